/*
 * Message contract for the broker. Every member is read-only except Data, which is settable so the
 * payload can be assigned after the message is created.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Mqtt
{
    /// <summary>
    /// Represents information sent to MQTT broker
    /// </summary>
    public interface IMqttMessage
    {
        string Topic { get; }
        string DeviceID { get; }
        string OsVersion { get; }
        string AppVersion { get; }
        DateTimeOffset Created { get; }
        string JWT { get; }

        object Data { get; set; }

        string MessageID { get; }
    }
}
