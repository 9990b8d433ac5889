/*
 * Creates IMqttMessage instances stamped with device and app details and serializes them to JSON
 * with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.MQTT
{
    public class MqttMessageBuilder : IMqttMessageBuilder
    {
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        private readonly IAppInfoService _appInfoService;

        public MqttMessageBuilder(IDeviceInfoAccessor deviceInfoAccessor, IAppInfoService appInfoService)
        {
            _deviceInfoAccessor = deviceInfoAccessor;
            _appInfoService = appInfoService;
        }

        /// <summary>
        /// A given created time is converted to UTC, and DateTime.UtcNow is used when none is
        /// passed; for example, 10:00 at +02:00 becomes 08:00 at +00:00. Each call draws a new GUID
        /// for MessageID.
        /// </summary>
        public async Task<IMqttMessage> BuildMessage(string topic, object data, DateTimeOffset? created = null)
        {
            return new MqttMessage()
            {
                AppVersion = _appInfoService.FriendlyVersionString,
                Topic = topic,
                OsVersion = _deviceInfoAccessor.OsVersion,
                Created = (created ?? DateTime.UtcNow).ToUniversalTime(),
                DeviceID = await _deviceInfoAccessor.GetDeviceId(),
                MessageID = Guid.NewGuid().ToString(),
                Data = data
            };
        }

        /// <summary>
        /// Produces {"Header":{DeviceID, OsVersion, AppVersion, Created}, "Data":...}; Topic,
        /// MessageID and JWT are left out of the payload.
        /// </summary>
        public string FormatPayload(IMqttMessage message)
        {
            return JsonConvert.SerializeObject(new
            {
                Header = new { message.DeviceID, message.OsVersion, message.AppVersion, message.Created },
                message.Data
            });
        }
    }
}
