/*
 * Records MQTT and HTTP messages separately, returns both together as one stats object, and purges
 * messages older than a given time, all asynchronously.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IMqttMessageStatsService
    {
        Task RecordMqttMessage(IMqttMessage message);
        Task RecordHttpMessage(IMqttMessage message);
        Task<IMqttMessageStats> GetRecordedMessages();
        Task PurgeOldMessages(DateTimeOffset deleteMessagesOlderThan);
    }
}
