/*
 * Separate success flags for MQTT and HTTP, an offline flag and an error message.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public class MqttResult : IMqttResult
    {
        public bool IsOffine { get; set; }
        public bool IsMqttSuccessful { get; set; }
        public bool IsHttpSuccessful { get; set; }
        public string ErrorMessage { get; set; }
    }
}
