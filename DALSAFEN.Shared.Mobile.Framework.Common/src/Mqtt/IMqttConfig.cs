/*
 * MQTT connection settings: server, port, whether TLS is used, and quality of service. The connect
 * and publish timeouts are nullable, so a setting can leave either one unset.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttConfig
    {
        string Server { get; }
        int Port { get; }
        bool UseTls { get; }
        MqttQualityOfService QualityOfService { get; }
        TimeSpan? ConnectTimeout { get; }
        TimeSpan? PublishTimeout { get; }
    }
}
