/*
 * The three MQTT delivery levels, in order, taking the values 0, 1 and 2.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public enum MqttQualityOfService
    {
        AtMostOnce,
        AtLeastOnce,
        ExactlyOnce
    }
}
