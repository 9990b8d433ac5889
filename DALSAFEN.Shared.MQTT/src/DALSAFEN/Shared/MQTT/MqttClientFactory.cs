/*
 * Hands out wrappers around one MQTTnet client held in a static cache that every factory instance
 * shares. GetClient builds a new MqttClient wrapper on each call, filling it with the injected
 * services, the caller's fallback request and an authorized REST client. GetOrCreateClient reuses
 * the cached MQTTnet client when server, port, TLS and connect timeout all match. A mismatch
 * creates a new client, replaces the cache entry and attaches a handler that logs disconnections.
 */
using MQTTnet;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Shared.MQTT
{
    public class MqttClientFactory : IMqttClientFactory
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IMqttMessageBuilder _messageBuilder;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        private readonly IMqttCredentialsManager _credentialsManager;


        internal static ConfiguredClient ExistingConfiguredClient { get; set; }

        public MqttClientFactory(IRestClientFactory restClientFactory, IMqttMessageBuilder messageBuilder, ISecurityContextAccessor securityContextAccessor, IDeviceInfoAccessor deviceInfoAccessor, IMqttCredentialsManager credentialsManager)
        {
            _restClientFactory = restClientFactory;
            _messageBuilder = messageBuilder;
            _securityContextAccessor = securityContextAccessor;
            _deviceInfoAccessor = deviceInfoAccessor;
            _credentialsManager = credentialsManager;
        }

        public DALSAFEN.Shared.Mobile.Framework.Common.Mqtt.IMqttClient GetClient(IMqttConfig configuration, IRestRequest httpFallback)
        {
            return new MqttClient()
            {
                Client = GetOrCreateClient(configuration),
                Configuration = configuration,
                CredentialsManager = _credentialsManager,
                HttpFallback = httpFallback,
                MessageBuilder = _messageBuilder,
                SecurityContextAccessor = _securityContextAccessor,
                RestClient = _restClientFactory.GetAuthorizedClient(),
                DeviceInfoAccessor = _deviceInfoAccessor
            };
        }

        internal MQTTnet.IMqttClient GetOrCreateClient(IMqttConfig config)
        {
            // Fields outside this comparison, such as PublishTimeout and QualityOfService, don't
            // force a new client, and the cached Config keeps the values of the call that created
            // it. Each wrapper still uses its own configuration. Example: a config that differs
            // only in PublishTimeout gets the same client.
            if (ExistingConfiguredClient != null && ExistingConfiguredClient.Config.ConnectTimeout == config.ConnectTimeout && ExistingConfiguredClient.Config.Port == config.Port && ExistingConfiguredClient.Config.Server == config.Server && ExistingConfiguredClient.Config.UseTls == config.UseTls)
            {
                return ExistingConfiguredClient.Client;
            }

            MQTTnet.IMqttClient client = new MQTTnet.MqttClientFactory().CreateMqttClient();
            ExistingConfiguredClient = new ConfiguredClient(config, client);
            // The handler is attached only when a client is created, so returning a cached client
            // adds no further handlers.
            client.DisconnectedAsync += new DisconnectedHandler().HandleDisconnectedAsync;
            return client;
        }

        private class DisconnectedHandler
        {
            public Task HandleDisconnectedAsync(MqttClientDisconnectedEventArgs eventArgs)
            {
                Log.Info($"MQTT client disconnected: {eventArgs.Reason}");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Pairs a client with the configuration it was built from, so later calls can compare
        /// against it.
        /// </summary>
        internal class ConfiguredClient
        {
            public IMqttConfig Config { get; private set; }
            public MQTTnet.IMqttClient Client { get; private set; }

            public ConfiguredClient(IMqttConfig config, MQTTnet.IMqttClient client)
            {
                Config = config;
                Client = client;
            }
        }
    }
}
