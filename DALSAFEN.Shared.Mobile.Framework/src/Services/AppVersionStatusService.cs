/*
 * Asks the server whether this app version is supported for a product and platform, and caches the
 * last successful answer. When there is no internet, or the query comes back offline or
 * unsuccessful, it returns Supported, so a check that cannot be made never reports anything else.
 * A successful answer is reused for an equal query (same product, platform and version string)
 * while it is younger than MaxCacheDuration. Only one query and answer pair is kept.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    internal class AppVersionStatusService : IAppVersionStatusService
    {
        /// <summary>
        /// With the default of 14 hours, an answer stored at 08:00 is reused until just before
        /// 22:00.
        /// </summary>
        internal TimeSpan MaxCacheDuration { get; set; } = TimeSpan.FromHours(14);
        private readonly INetworkAccessAccessor _networkAccessAccessor;
        private readonly IAppInfoService _appInfoService;
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        private readonly IOnlineQueryHandler<IAppVersionStatusQuery, AppVersionStatus> _appVersionQueryHandler;
        private IAppVersionStatusQuery _lastRequest;
        private AppVersionStatus? _lastResponse;
        /// <summary>
        /// Starts at MinValue, but _lastResponse stays null until the first success, so the cache
        /// check cannot pass before then.
        /// </summary>
        private DateTimeOffset _lastResponseTimestamp = DateTimeOffset.MinValue;

        public AppVersionStatusService(INetworkAccessAccessor networkAccessAccessor,
                                       IAppInfoService appInfoService,
                                       IDeviceInfoAccessor deviceInfoAccessor,
                                       IOnlineQueryHandler<IAppVersionStatusQuery, AppVersionStatus>
                                       appVersionQueryHandler)
        {
            _networkAccessAccessor = networkAccessAccessor;
            _appInfoService = appInfoService;
            _deviceInfoAccessor = deviceInfoAccessor;
            _appVersionQueryHandler = appVersionQueryHandler;
        }

        public async Task<AppVersionStatus> GetAppVersionStatusAsync(string product)
        {

            if (NetworkAccess.Internet != _networkAccessAccessor.NetworkAccess)
            {
                return AppVersionStatus.Supported;
            }
            var query = new AppVersionStatusQuery
            {
                Product = product,
                Platform = _deviceInfoAccessor.Platform,
                VersionNumber = _appInfoService.FriendlyVersionString
            };
            // All four conditions must hold. A query for another product misses, and after a
            // successful fetch it replaces the single cached pair.
            if (_lastResponse.HasValue && null != _lastRequest && _lastRequest.Equals(query) &&
                (DateTimeOffset.Now - _lastResponseTimestamp) < MaxCacheDuration)
            {
                return _lastResponse.Value;
            }

            var response = await _appVersionQueryHandler.HandleAsync(query);
            // Failed or offline responses are not cached, so the next call asks the server again.
            if (response.IsOffine || !response.IsSuccessful)
            {
                return AppVersionStatus.Supported;
            }

            _lastRequest = query;
            _lastResponse = response.Result;
            _lastResponseTimestamp = DateTimeOffset.Now;
            return response.Result;
        }

        private class AppVersionStatusQuery : IAppVersionStatusQuery
        {
            public string Product { get; set; }
            public string Platform { get; set; }
            public string VersionNumber { get; set; }

            /// <summary>
            /// Compares the three fields against any IAppVersionStatusQuery; for any other object
            /// it falls back to reference equality.
            /// </summary>
            public override bool Equals(object otherQuery)
            {
                if(otherQuery is IAppVersionStatusQuery query)
                {
                    return Product == query.Product && Platform == query.Platform && VersionNumber == query.VersionNumber;
                }
                return base.Equals(otherQuery);
            }
        }
    }
}
