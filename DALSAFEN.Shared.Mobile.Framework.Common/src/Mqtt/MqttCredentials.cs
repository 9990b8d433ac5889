/*
 * Mutable username and password pair for MQTT, cached by MqttCredentialsManager.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public class MqttCredentials : IMqttCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
