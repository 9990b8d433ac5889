/*
 * Fetches MQTT credentials from the API server for online queries. HandleAsync sends a GET to the
 * credentials path under ApiServer through an authorized REST client. It wraps the returned
 * MqttCredentials in a success result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.QueryHandlers
{
    internal class OnlineMqttCredentialsQueryHandler: IOnlineQueryHandler<IMqttCredentialsQuery, IMqttCredentials>
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IServiceUriProvider _uriProvider;

        public OnlineMqttCredentialsQueryHandler(IRestClientFactory restClientFactory,
            IServiceUriProvider uriProvider)
        {
            _restClientFactory = restClientFactory;
            _uriProvider = uriProvider;
        }

        public async Task<IOnlineResult<IMqttCredentials>> HandleAsync(IMqttCredentialsQuery query)
        {
            var client = _restClientFactory.GetAuthorizedClient();
            var request = new RestRequest
            {
                RequestMethod = "GET",
                Uri = new Uri($"{_uriProvider.ApiServer}/core/mqtt-credentials")
            };

            var mqttCredentials = await client.SendRequestAsync<MqttCredentials>(request);

            // A null response and an unsuccessful one are handled the same way, so any failed
            // request reaches the caller as Offline, with no error details.
            if (mqttCredentials != null && mqttCredentials.IsSuccessful)
            {
                return OnlineResult<IMqttCredentials>.Success(mqttCredentials.Result);
            }

            
            return OnlineResult<IMqttCredentials>.Offline;
        }
    }
}
