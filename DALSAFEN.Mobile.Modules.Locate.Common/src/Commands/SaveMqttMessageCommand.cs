/*
 * Mutable command carrying one message to save, with an IsHttp flag that separates HTTP-recorded
 * messages from MQTT ones.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public class SaveMqttMessageCommand : ICommand
    {
        public IMqttMessage MqttMessage { get; set; }
        public Boolean IsHttp { get; set; }
    }
}
