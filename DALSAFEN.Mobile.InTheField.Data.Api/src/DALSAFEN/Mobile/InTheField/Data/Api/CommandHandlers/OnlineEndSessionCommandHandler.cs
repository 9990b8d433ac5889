/*
 * Ends the operator's field session on the auth server. HandleAsync sends a bodyless POST to the
 * end-session path through an authorized REST client and maps the reply to an online result.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.CommandHandlers
{
    internal class OnlineEndSessionCommandHandler :
        IOnlineCommandHandler<EndSessionCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineEndSessionCommandHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(EndSessionCommand command)
        {
            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineEndSessionCommandHandler));

            var request = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new System.Uri(_uriProvider.AuthServer + "/in-the-field/end-session")
            };

            var result = await client.SendRequestAsync(request);

            // Only the offline flag changes the outcome. Any other result the client returns is
            // reported to the caller as success.
            return result.IsOffine ? OnlineResult.Offline : OnlineResult.Success();
        }
    }
}
