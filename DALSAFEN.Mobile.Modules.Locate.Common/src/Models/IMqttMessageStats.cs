/*
 * Recorded message statistics, split into MQTT messages and HTTP messages as two separate
 * sequences.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface IMqttMessageStats
    {
        IEnumerable<IMqttMessage> MqttMessages { get; }
        IEnumerable<IMqttMessage> HttpMessages { get; }
    }
}
