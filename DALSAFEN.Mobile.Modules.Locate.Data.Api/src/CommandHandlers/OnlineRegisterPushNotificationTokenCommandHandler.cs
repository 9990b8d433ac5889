/*
 * Registers a device's push token by POSTing a JSON body with DeviceId and Token to the API
 * server's /field/push-notifications/enroll endpoint through an authorized REST client. The
 * response is then mapped to an offline, success or failed result.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
    internal class OnlineRegisterPushNotificationTokenCommandHandler : IOnlineCommandHandler<IRegisterPushNotificationTokenCommand>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineRegisterPushNotificationTokenCommandHandler(IRestClientFactory restClientFactory, IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult> HandleAsync(IRegisterPushNotificationTokenCommand command)
        {
            var body = new RegisterPushTokenRequest()
            {
                DeviceId = command.DeviceId,
                Token = command.PushToken
            };

            var restClient = _restClientFactory.GetAuthorizedClient(nameof(OnlineRegisterPushNotificationTokenCommandHandler));

            var result = await restClient.SendRequestAsync(new RestRequest
            {
                RequestMethod = "POST",
                Uri = new Uri($"{_uriProvider.ApiServer}/field/push-notifications/enroll"),
                Body = JsonConvert.SerializeObject(body),
            });

            // Offline is checked before success. Any response that is neither offline nor
            // successful becomes Failed.
            if (result.IsOffine)
            {
                return OnlineResult.Offline;
            }
            else if (result.IsSuccessful)
            {
                return OnlineResult.Success();
            }

            return OnlineResult.Failed;
        }

        /// <summary>
        /// Serialized by Json.NET with no settings or attributes, so the JSON keys are the property
        /// names as written.
        /// </summary>
        private class RegisterPushTokenRequest
        {
            public string DeviceId { get; set; }

            public string Token { get; set; }
        }
    }
}
