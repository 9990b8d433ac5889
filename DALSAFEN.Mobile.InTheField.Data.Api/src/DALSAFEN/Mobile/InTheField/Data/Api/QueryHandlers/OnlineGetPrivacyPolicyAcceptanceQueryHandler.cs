/*
 * Fetches the privacy policy acceptance from the API server with an authorized GET and wraps the
 * deserialized PrivacyPolicyAcceptance in an online result. A 404 is listed in AllowedStatusCodes
 * so that response is passed through to the result. Offline is reported separately, and every
 * other outcome is returned as success.
 */
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Models;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.InTheField.Data.Api.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.QueryHandlers
{
    internal class OnlineGetPrivacyPolicyAcceptanceQueryHandler :
        IOnlineQueryHandler<GetPrivacyPolicyAcceptanceQuery, IPrivacyPolicyAcceptance>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineGetPrivacyPolicyAcceptanceQueryHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IPrivacyPolicyAcceptance>> HandleAsync(GetPrivacyPolicyAcceptanceQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineGetPrivacyPolicyAcceptanceQueryHandler));

            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new System.Uri(_uriProvider.ApiServer + "/field/privacy-policy-acceptances"),
                AllowedStatusCodes = new[] { HttpStatusCode.NotFound } // Allow 404 to pass to result
            };

            var restResult = await client.SendRequestAsync<PrivacyPolicyAcceptance>(request);

            if (restResult.IsOffine)
            {
                return OnlineResult<IPrivacyPolicyAcceptance>.Offline;
            }

            // Success is returned even after a 404, carrying whatever Result the client produced
            // for it. A success here therefore does not by itself mean that an acceptance exists.
            return OnlineResult<IPrivacyPolicyAcceptance>.Success(restResult.Result);
        }
    }
}
