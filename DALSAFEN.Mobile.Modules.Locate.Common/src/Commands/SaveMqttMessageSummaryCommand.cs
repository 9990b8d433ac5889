/*
 * Mutable command holding two message collections, MQTT and HTTP, matching the two sequences that
 * IMqttMessageStats exposes.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public class SaveMqttMessageSummaryCommand : ICommand
    {
        public IEnumerable<IMqttMessage> MqttMessages { get; set; }
        public IEnumerable<IMqttMessage> HttpMessages { get; set; }
    }
}
