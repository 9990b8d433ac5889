/*
 * Creates an MQTT client from a configuration and an HTTP request used as fallback.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttClientFactory
    {
        IMqttClient GetClient(IMqttConfig configuration, IRestRequest httpFallback);
    }
}
