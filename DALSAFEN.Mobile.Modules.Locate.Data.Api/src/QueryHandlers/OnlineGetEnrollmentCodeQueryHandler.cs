/*
 * Requests an enrollment short code by posting the device id, platform, user id and mobile group
 * id as JSON to the API server's device-provisioning endpoint through an authorized REST client.
 * The response becomes an online result: Offline, Failed, or Success wrapping the returned string
 * in a private EnrollmentCode. The handler holds only its injected services, so calls need no set
 * order.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.QueryHandlers
{
    /// <summary>
    /// Asks the server for a new enrollment short code for this device, user and mobile group.
    /// </summary>
    internal class OnlineGetEnrollmentCodeQueryHandler : IOnlineQueryHandler<IGetEnrollmentCode, IEnrollmentCode>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDeviceInfoAccessor _deviceInfo;

        public OnlineGetEnrollmentCodeQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider, ISecurityContextAccessor securityContextAccessor, IDeviceInfoAccessor deviceInfo)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _securityContextAccessor = securityContextAccessor;
            _deviceInfo = deviceInfo;
        }

        public async Task<IOnlineResult<IEnrollmentCode>> HandleAsync(IGetEnrollmentCode query)
        {
            // User and group ids are read with null-propagation, so a missing security context
            // sends nulls in the body instead of throwing.
            var body = new
            {
                deviceId = query.DeviceId,
                platform = _deviceInfo.Platform,
                clientAppUserId = _securityContextAccessor?.User?.Id,
                mobileAppGroupId = _securityContextAccessor?.MobileGroup?.Id,
            };

            // nameof ties the client name to this class, so renaming the class changes the name
            // passed to the factory.
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetEnrollmentCodeQueryHandler));
            // The response is read as a string; the path is appended after a slash, so a trailing
            // slash on ApiServer would give a double slash in the URI.
            var result = await client.SendRequestAsync<string>(new RestRequest
            {
                RequestMethod = "POST",
                Uri = new Uri($"{_uriProvider.ApiServer}/field/device-provisioning"),
                Body = JsonConvert.SerializeObject(body),
            });
            // Offline is tested before success, so a result flagged offline returns Offline
            // whatever its success flag says.
            if (result.IsOffine)
            {
                return OnlineResult<IEnrollmentCode>.Offline;
            }

            if (!result.IsSuccessful)
            {
                return OnlineResult<IEnrollmentCode>.Failed;
            }

            // Only the success path logs, and the code itself is not written to the log.
            Log.Info("Received locate enrollment code");

            // A missing result gives an enrollment code whose ShortCode is null.
            return OnlineResult<IEnrollmentCode>.Success(new EnrollmentCode(result.Result?.ToString()));
        }

        /// <summary>
        /// Callers see this only through IEnrollmentCode, though ShortCode keeps a public setter.
        /// </summary>
        private class EnrollmentCode : IEnrollmentCode
        {
            public string ShortCode { get; set; }

            public EnrollmentCode(string code)
            {
                ShortCode = code;
            }
        }
    }
}
