/*
 * Publish outcome: offline flag, separate MQTT and HTTP success flags, and an error message.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttResult
    {
        bool IsOffine { get; }

        bool IsMqttSuccessful { get; }

        bool IsHttpSuccessful { get; }

        string ErrorMessage { get; }
    }
}
