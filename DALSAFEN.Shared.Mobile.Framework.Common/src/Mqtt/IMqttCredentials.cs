/*
 * Username and password used to authenticate with an MQTT broker.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttCredentials
    {
        string Username { get; }
        string Password { get; }
    }
}
