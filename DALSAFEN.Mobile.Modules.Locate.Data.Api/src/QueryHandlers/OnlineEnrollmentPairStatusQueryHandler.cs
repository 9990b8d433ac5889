/*
 * Asks the API server whether a device has an enrollment pairing by sending a GET to
 * status-by-device-id through an authorized client. The reply is turned into a three-way answer:
 * true on success, false when the server returns 404, and offline or failed otherwise.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Api.DTOs;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.QueryHandlers
{
    internal class OnlineEnrollmentPairStatusQueryHandler : IOnlineQueryHandler<IGetEnrollmentPairStatusQuery, bool?>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public OnlineEnrollmentPairStatusQueryHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider, ISecurityContextAccessor securityContextAccessor)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
            _securityContextAccessor = securityContextAccessor;
        }

        public async Task<IOnlineResult<bool?>> HandleAsync(IGetEnrollmentPairStatusQuery query)
        {
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/field/device-enrollments/status-by-device-id/{query?.DeviceId}"),
                AllowedStatusCodes = new HttpStatusCode[] { HttpStatusCode.NotFound },
            };

            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineEnrollmentPairStatusQueryHandler));
            var result = await client.SendRequestAsync(request);
            // The order matters: offline first, then success, then 404. Example: a 404 gives
            // Success(false), while a 500 falls through to Failed.
            if (result.IsOffine)
            {
                return OnlineResult<bool?>.Offline;
            }

            if (result.IsSuccessful)
            {
                return OnlineResult<bool?>.Success(true);
            }

            if(result.HttpStatusCode == HttpStatusCode.NotFound)
            {
                return OnlineResult<bool?>.Success(false);
            }
            
            return OnlineResult<bool?>.Failed;
        }
    }
}
