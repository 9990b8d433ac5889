/*
 * Publishes a payload to a broker topic, with a platform suffix added, through an MQTT client that
 * is created on first use and given an HTTP fallback request aimed at the API server's /core/mqtt
 * endpoint. The constructor builds that fallback request once. SendData creates the client and, if
 * the shared static uploader is already set, attaches a handler that passes fallback requests to
 * it. Each sent message is then recorded by the transport that delivered it, and the call reports
 * true when either MQTT or HTTP succeeded.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Api.CommandHandlers
{
    public class BaseOnlineSaveCommandHandler
    {
        private readonly IServiceUriProvider _uriProvider;
        private readonly IMqttClientFactory _mqttClientFactory;
        private readonly IMqttConfigProvider _mqttConfigProvider;
        private readonly IMqttMessageBuilder _mqttMessageBuilder;
        private readonly IMqttMessageStatsService _mqttMessageStatsService;

        private readonly RestRequest _httpFallback;
        
        /// <summary>
        /// Static, so one uploader is shared by every instance of this class and its subclasses;
        /// OnlineSaveDeviceStatusCommandHandler.Uploader reads and writes this same field.
        /// </summary>
        protected static IBackgroundDeviceStatusUploader _uploader;

        /// <summary>
        /// Null until the first SendData call on this instance, then reused for every later send.
        /// </summary>
        private IMqttClient _mqttClient;

        protected INetworkAccessAccessor NetworkAccessAccessor { get; set; }

        /// <summary>
        /// Only Android and iOS get a suffix; on any other platform the topic is sent unchanged.
        /// </summary>
        private Dictionary<DevicePlatform, string> PlatformSuffixes = new Dictionary<DevicePlatform, string>
        {
            { DevicePlatform.Android, "/android" },
            { DevicePlatform.iOS, "/ios" }
        };

        public BaseOnlineSaveCommandHandler(
            IServiceUriProvider uriProvider, 
            IMqttClientFactory mqttClientFactory, 
            IMqttConfigProvider mqttConfigProvider,
            IMqttMessageBuilder mqttMessageBuilder,
            IMqttMessageStatsService mqttMessageStatsService,
            INetworkAccessAccessor networkAccessAccessor)
        {
            _uriProvider = uriProvider;
            _mqttClientFactory = mqttClientFactory;
            _mqttConfigProvider = mqttConfigProvider;
            _mqttMessageBuilder = mqttMessageBuilder;
            _mqttMessageStatsService = mqttMessageStatsService;
            NetworkAccessAccessor = networkAccessAccessor;
            // The same request object is given to the client factory and later gets its Handler
            // assigned, so the handler set in SendData applies to the fallback this client uses.
            _httpFallback = new RestRequest
            {
                Uri = new Uri($"{_uriProvider.ApiServer}/core/mqtt"),
                RequestMethod = "POST"
            };
        }

        internal async Task<bool> SendData(string topic, object data, DateTimeOffset? createdTimestamp)
        {
            if (_mqttClient == null)
            {
                _mqttClient = _mqttClientFactory.GetClient(_mqttConfigProvider.ActiveMqttConfiguration, _httpFallback);

                // The uploader is only checked once, when the client is created. If it is set
                // after this instance's first send, no handler is attached. When a handler is
                // attached, it reads the static field each time it runs, so it always uses the
                // current uploader.
                if (_uploader != null)
                {
                    _httpFallback.Handler = (request) =>
                    {
                        Log.Debug($"{nameof(BaseOnlineSaveCommandHandler)} - Using httpFallback handler");
                        _uploader?.Start(request);
                    };
                }
            }

            // Example: topic "raw/device-status/v1/in-the-field" on Android becomes
            // "raw/device-status/v1/in-the-field/android".
            if (PlatformSuffixes.ContainsKey(DeviceInfo.Platform))
            {
                topic += PlatformSuffixes[DeviceInfo.Platform];
            }
            
            var message = await _mqttMessageBuilder.BuildMessage(topic, data, createdTimestamp);
            var result = await _mqttClient.PublishAsync(message);

            // Offline results are not logged; only real failures of both transports are.
            if (!result.IsMqttSuccessful && !result.IsHttpSuccessful && !result.IsOffine)
            {
                Log.Info($"Failed to publish to {topic} - {result.ErrorMessage}");
            }

            // MQTT success is checked first, so a message is recorded once, under the transport
            // that delivered it.
            if (result.IsMqttSuccessful)
            {
                await _mqttMessageStatsService.RecordMqttMessage(message);
            }
            else if (result.IsHttpSuccessful)
            {
                await _mqttMessageStatsService.RecordHttpMessage(message);
            }

            // Offline and failed outcomes both return false, so callers cannot tell them apart
            // from this value.
            return result.IsMqttSuccessful || result.IsHttpSuccessful;
        }
    }
}
