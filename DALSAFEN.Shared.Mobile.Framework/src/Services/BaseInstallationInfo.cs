/*
 * Holds installation and device facts for an app. Manufacturer, model, platform and OS version are
 * copied once from the device accessor in the constructor and cannot change afterwards. Version,
 * installation date and push token are set only by subclasses, while the two ids and the target
 * environment can be set by anyone. The device id is not cached: every GetDeviceIdAsync call asks
 * the accessor again.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class BaseInstallationInfo : IInstallationInfo
    {
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        /// <summary>
        /// Get-only and virtual with no initializer, so it is null unless a subclass overrides it.
        /// </summary>
        public virtual string ProductName { get; }
        public string AppCenterId { get; set; }
        public string AnalyticId { get; set; }

        public string DeviceManufacturer { get; private set; }
        public string DeviceModel { get; private set; }
        public string DevicePlatform { get; private set; }
        public string DeviceOsVersion { get; private set; }
        public string ApplicationVersion { get; protected set; }
        public DateTimeOffset? InstallationDate { get; protected set; }
        public string PushMessagingToken { get; protected set; }
        public DalsafenEnvironment TargetEnvironment { get; set; }
               
        public BaseInstallationInfo(IDeviceInfoAccessor deviceInfoAccessor)
        {
            _deviceInfoAccessor = deviceInfoAccessor;
            DeviceManufacturer = deviceInfoAccessor.Manufacturer;
            DeviceModel = deviceInfoAccessor.Model;
            DevicePlatform = deviceInfoAccessor.Platform;
            DeviceOsVersion = deviceInfoAccessor.OsVersion;
        }

        /// <summary>
        /// This interfaces with IDeviceInfoAccessor to get your device id.
        /// </summary>
        /// <returns>
        /// Returns the current device id.
        /// </returns>
        public Task<string> GetDeviceIdAsync()
        {
            return _deviceInfoAccessor.GetDeviceId();
        }
    }   
}
