/*
 * Loads the saved installation record for one product from local storage. The handler runs only
 * when the query has a non-empty product name. It asks the configuration service for that
 * product's history folder and creates the folder if it is absent. It then deserializes the first
 * file found there from JSON into the private InstallationInfo type. An empty folder, a null or
 * empty product name, or a null query each yield a completed task holding null, so callers must
 * handle a missing record.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Shared.Mobile.Framework.QueryHandlers
{
    /// <summary>
    /// Reads installation information from disk
    /// </summary>
    internal class LocalGetInstallationHistoryQueryHandler : ILocalQueryHandler<IInstallationInfoQuery, IInstallationInfo>
    {
        private readonly Common.Services.IConfigurationService _configService;

        public LocalGetInstallationHistoryQueryHandler(Common.Services.IConfigurationService configService)
        {
            _configService = configService;
        }

        /// <inheritdoc/>
        public Task<IInstallationInfo> HandleAsync(IInstallationInfoQuery query)
        {
            IInstallationInfo copy = null;
            if(!string.IsNullOrEmpty(query?.ProductName))
            {
                var historyPath = _configService?.GetInstallHistoryPath(query.ProductName);
                // CreateDirectory does nothing when the folder already exists, so the GetFiles
                // call below does not fail on a first run when no history has been written yet.
                Directory.CreateDirectory(historyPath);
                var files = Directory.GetFiles(historyPath);
                if (files.Any())
                {
                    // Only the first file in the listing is read and any others are ignored; the
                    // listing order is not sorted here.
                    copy = JsonConvert.DeserializeObject<InstallationInfo>(File.ReadAllText(files.FirstOrDefault()));
                }
            }
            return Task.FromResult(copy);
        }

        /// <summary>
        /// Gives Json.NET a concrete type to create, because it cannot create an instance of the
        /// interface. Each property is filled from the JSON key of the same name, and keys with no
        /// matching property are skipped.
        /// </summary>
        private class InstallationInfo : IInstallationInfo
        {
            /// <inheritdoc/>
            public string ProductName { get; set; }
            /// <inheritdoc/>
            public string AppCenterId { get; set; }

            /// <inheritdoc/>
            public string AnalyticId { get; set; }

            /// <inheritdoc/>
            public string DeviceId { get; set; }

            /// <inheritdoc/>
            public string DeviceManufacturer { get; set; }

            /// <inheritdoc/>
            public string DeviceModel { get; set; }

            /// <inheritdoc/>
            public string DevicePlatform { get; set; }

            /// <inheritdoc/>
            public string DeviceOsVersion { get; set; }

            /// <inheritdoc/>
            public string ApplicationVersion { get; set; }

            /// <inheritdoc/>
            public System.DateTimeOffset? InstallationDate { get; set; }

            /// <inheritdoc/>
            public string PushMessagingToken { get; set; }

            /// <inheritdoc/>
            public DalsafenEnvironment TargetEnvironment { get; set; }

            /// <inheritdoc/>
            public Task<string> GetDeviceIdAsync()
            {
                // Returns the deserialized DeviceId as stored, without querying the device.
                return Task.FromResult(DeviceId);
            }
        }
    }
}
