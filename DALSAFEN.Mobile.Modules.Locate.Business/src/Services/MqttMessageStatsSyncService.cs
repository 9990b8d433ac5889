using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    /// <summary>
    /// Uploads the summary of the messages recorded so far and, once the server has it, purges them
    /// locally so each message is counted once.
    /// </summary>
    internal class MqttMessageStatsSyncService : IMqttMessageStatsSyncService
    {
        private readonly IMqttMessageStatsService _mqttMessageStatsService;
        private readonly IOnlineCommandHandler<SaveMqttMessageSummaryCommand> _onlineSaveSummaryHandler;

        public MqttMessageStatsSyncService(IMqttMessageStatsService mqttMessageStatsService,
            IOnlineCommandHandler<SaveMqttMessageSummaryCommand> onlineSaveSummaryHandler)
        {
            _mqttMessageStatsService = mqttMessageStatsService;
            _onlineSaveSummaryHandler = onlineSaveSummaryHandler;
        }

        /// <summary>
        /// Nothing flows down from the server for this data.
        /// </summary>
        public Task DownloadAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only messages created before the read are purged, so one recorded meanwhile waits for the
        /// next summary. A failed upload keeps every message for the next call.
        /// </summary>
        public async Task UploadAsync()
        {
            var readTime = DateTimeOffset.UtcNow;
            var recorded = await _mqttMessageStatsService.GetRecordedMessages();
            var result = await _onlineSaveSummaryHandler.HandleAsync(new SaveMqttMessageSummaryCommand
            {
                MqttMessages = recorded?.MqttMessages,
                HttpMessages = recorded?.HttpMessages
            });

            if (result.IsSuccessful)
            {
                await _mqttMessageStatsService.PurgeOldMessages(readTime);
            }
            else
            {
                Log.Info($"{nameof(MqttMessageStatsSyncService)} - message summary not uploaded, kept for the next attempt");
            }
        }
    }
}
