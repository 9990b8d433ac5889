/*
 * Carries a message's topic, IDs, device and app details, creation time, token and data;
 * MqttMessageBuilder fills it and serializes only some of these fields.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Shared.MQTT
{
    public class MqttMessage : IMqttMessage
    {
        public string Topic { get; set; }

        public string MessageID { get; set; }

        public string DeviceID { get; set; }

        public string OsVersion { get; set; }

        public string AppVersion { get; set; }

        public DateTimeOffset Created { get; set; }
        
        public string JWT { get; set; }

        public object Data { get; set; }
    }
}
