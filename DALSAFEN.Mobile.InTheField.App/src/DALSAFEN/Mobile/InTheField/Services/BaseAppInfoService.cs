using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.Services
{
    /// <summary>
    /// Subclasses supply the settings key for the install id and build the installation object,
    /// while this base class owns creating and persisting the id.
    /// </summary>
    public abstract class BaseAppInfoService : IAppInfoService
    {
        /// <summary>
        /// the attribute name of the Id used to uniquely identify our app installations
        /// </summary>
        protected abstract string AnalyticsIdKeyName { get; }

        /// <summary>
        /// An accessor for device information
        /// </summary>
        protected readonly IDeviceInfoAccessor _deviceInfoAccessor;
        /// <summary>
        /// Our environment manager
        /// </summary>
        protected readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        /// <summary>
        /// Constructor that initializes our base dependencies
        /// </summary>
        protected BaseAppInfoService(IDeviceInfoAccessor deviceInfoAccessor,
                                     IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _deviceInfoAccessor = deviceInfoAccessor;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
        }

        /// <summary>
        /// A string containing the Version and Build of the particular Application, 
        /// e.g. "{versionstring} ({buildstring})"
        /// </summary>
        public string FriendlyVersionString => AppInfo.VersionString + " (" + AppInfo.BuildString + ")";

        /// <summary>
        /// Builds an object with installation info for this particular device
        /// </summary>
        public async Task<IInstallationInfo> GetInstallationInfo()
        {
            // The id is fetched or created first, so CreateInstallationInfo always receives the
            // value stored for this device.
            var analyticsId = await GetAnalyticsInstallId();

            return CreateInstallationInfo(analyticsId);
        }

        /// <summary>
        /// Builds an IInstallationInfo object
        /// </summary>
        protected abstract IInstallationInfo CreateInstallationInfo(string analyticsId);

        /// <summary>
        /// Returns an identifier that identifies our app on this device.
        /// Will create one that is added to the app's properties if it doesn't already exist
        /// </summary>
        public async Task<string> GetAnalyticsInstallId()
        {
            // The id is created only when the key is absent, so repeated calls on one device keep
            // returning the same value.
            if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(AnalyticsIdKeyName))
            {
                Xamarin.Forms.Application.Current.Properties.Add(AnalyticsIdKeyName, Guid.NewGuid().ToString());
                // Saving right away writes the new id to storage, so it survives an app restart
                // and does not come back as a different id.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }

            // A stored null value comes back as null rather than throwing.
            return Xamarin.Forms.Application.Current.Properties[AnalyticsIdKeyName]?.ToString();
        }
    }
}
