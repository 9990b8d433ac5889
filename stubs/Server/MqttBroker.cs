// Stand-in for the backend's MQTT broker: MQTTnet's broker on localhost (port 18830 + the instance digit, no TLS). It lets in
// the logins the core/mqtt-credentials endpoint handed out (collection "mqttCredentials": Username, Password) and keeps every
// message published to it in the store (collection "mqttMessages": Topic, ClientId, Username, ReceivedOn, Payload - the JSON
// the app sent, or its text when it is not JSON), so the server and the tests can read what arrived.
using System;
using System.Net;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public sealed class MqttBroker
    {
        public const int BasePort = 18830;

        private readonly MqttServer _server;

        private MqttBroker(MqttServer server)
        {
            _server = server;
        }

        public static async Task<MqttBroker> StartAsync(Store store, int instance)
        {
            var port = BasePort + instance;
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            var server = new MqttServerFactory().CreateMqttServer(options);
            server.ValidatingConnectionAsync += e =>
            {
                var login = store.Find("mqttCredentials", c => (string)c["Username"] == e.UserName && (string)c["Password"] == e.Password);
                if (login == null)
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            server.InterceptingPublishAsync += e =>
            {
                var text = e.ApplicationMessage.ConvertPayloadToString() ?? "";
                JToken payload;
                try
                {
                    payload = JToken.Parse(text);
                }
                catch (JsonException)
                {
                    payload = text;
                }
                store.Add("mqttMessages", new JObject
                {
                    ["Topic"] = e.ApplicationMessage.Topic,
                    ["ClientId"] = e.ClientId,
                    ["Username"] = e.UserName,
                    ["ReceivedOn"] = DateTime.UtcNow,
                    ["Payload"] = payload
                });
                return Task.CompletedTask;
            };
            await server.StartAsync();
            return new MqttBroker(server);
        }

        public async Task StopAsync()
        {
            await _server.StopAsync();
            _server.Dispose();
        }
    }
}
