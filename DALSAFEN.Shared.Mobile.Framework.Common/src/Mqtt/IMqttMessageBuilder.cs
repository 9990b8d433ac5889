/*
 * Builds a message for a topic and data object, and turns a message into its payload string. The
 * created time is optional and defaults to null when left out.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    public interface IMqttMessageBuilder
    {
        Task<IMqttMessage> BuildMessage(string topic, object data, DateTimeOffset? created = null);
        string FormatPayload(IMqttMessage message);
    }
}
