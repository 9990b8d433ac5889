/*
 * Connection settings for an MQTT broker: host, port, TLS switch, quality of service and optional
 * connect and publish timeouts.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public class MqttConfig : IMqttConfig
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool UseTls { get; set; }
        public MqttQualityOfService QualityOfService { get; set; }
        public TimeSpan? ConnectTimeout { get; set; }
        public TimeSpan? PublishTimeout { get; set; }
    }
}
