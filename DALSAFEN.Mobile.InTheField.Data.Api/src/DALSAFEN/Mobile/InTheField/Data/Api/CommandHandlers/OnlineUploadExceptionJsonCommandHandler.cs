/*
 * Uploads a serialized exception payload to the auth server. When there is JSON to send,
 * HandleAsync posts the string unchanged as the body through an authorized REST client. It then
 * reports either offline or success.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Api.CommandHandlers
{
    internal class OnlineUploadExceptionJsonCommandHandler :
        IOnlineCommandHandler<IUploadExceptionJsonCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineUploadExceptionJsonCommandHandler(
            IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(IUploadExceptionJsonCommand command)
        {
            // Null and empty both count as nothing to send, so no client is created and the caller
            // still sees success.
            if (string.IsNullOrEmpty(command.ExceptionJson))
            {
                // No exceptions to upload.  Do nothing.
                return OnlineResult.Success();
            }

            var client = _restClientFactory.GetAuthorizedClient(nameof(OnlineUploadExceptionJsonCommandHandler));

            var request = new RestRequest
            {
                RequestMethod = "POST",
                Uri = new System.Uri(_uriProvider.AuthServer + "/in-the-field/exceptions"),
                Body = command.ExceptionJson
            };

            var result = await client.SendRequestAsync(request);

            // As with ending a session, only the offline flag is distinguished. Every other
            // outcome is treated as a successful upload.
            return result.IsOffine ? OnlineResult.Offline : OnlineResult.Success();
        }
    }
}
