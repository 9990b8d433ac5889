/*
 * MQTT client that publishes one message and reports the result asynchronously.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttClient
    {
        Task<IMqttResult> PublishAsync(IMqttMessage message);
    }
}
