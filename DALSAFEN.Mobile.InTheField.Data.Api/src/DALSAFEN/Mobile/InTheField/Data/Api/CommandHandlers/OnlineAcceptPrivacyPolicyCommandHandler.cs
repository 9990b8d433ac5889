/*
 * Posts the operator's privacy-policy acceptance to the API server through an authorized REST
 * client and turns the transport result into an online command result for the caller.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.CommandHandlers
{
    /// <summary>
    /// Records the operator's acceptance; the POST carries no body, so the server derives who
    /// accepted.
    /// </summary>
    internal class OnlineAcceptPrivacyPolicyCommandHandler :
        IOnlineCommandHandler<AcceptPrivacyPolicyCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineAcceptPrivacyPolicyCommandHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(AcceptPrivacyPolicyCommand command)
        {
            // The client must be authorized because the request has no body, so the server can
            // only identify the operator through the credentials this client sends.
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineAcceptPrivacyPolicyCommandHandler));

            var request = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new System.Uri(_uriProvider.ApiServer + "/field/privacy-policy-acceptances")
            };

            // Only the offline and success flags of the response are read; any response content is
            // ignored.
            var result = await client.SendRequestAsync(request);

            // Offline is distinguished first; a server error is reported as Failed.
            return result.IsOffine ? OnlineResult.Offline : result.IsSuccessful ? OnlineResult.Success() : OnlineResult.Failed;
        }
    }
}
