/*
 * Exposes the MQTT configuration currently in effect.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttConfigProvider
    {
        IMqttConfig ActiveMqttConfiguration { get; }
    }
}
