using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
	/// <summary>
	/// Stores sent and failed message records locally so statistics can be read and old entries
	/// purged.
	/// </summary>
	internal class MqttMessageStatsService : IMqttMessageStatsService
	{
		private ILocalCommandHandler<SaveMqttMessageCommand> _localSaveMessageCommandHandler;
		private ILocalCommandHandler<PurgeMqttMessagesCommand> _localPurgeMessagesCommandHandler;
		private ILocalQueryHandler<GetRecordedMqttMessagesQuery, IMqttMessageStats> _localGetMessagesHandler;

		public MqttMessageStatsService(
			ILocalCommandHandler<SaveMqttMessageCommand> localSaveMessageCommandHandler,
			ILocalCommandHandler<PurgeMqttMessagesCommand> localPurgeMessagesCommandHandler,
			ILocalQueryHandler<GetRecordedMqttMessagesQuery, IMqttMessageStats> localGetMessagesHandler)
		{
			_localGetMessagesHandler = localGetMessagesHandler;
			_localPurgeMessagesCommandHandler = localPurgeMessagesCommandHandler;
			_localSaveMessageCommandHandler = localSaveMessageCommandHandler;
		}

		/// <summary>
		/// Get sent and failed message statistics.
		/// </summary>
		/// <returns>Statistical information object with messages sent and failed, with details.</returns>
		public Task<IMqttMessageStats> GetRecordedMessages()
		{
			// If no handler is set this returns a null Task rather than a completed one, so
			// callers awaiting it get a NullReferenceException.
			return _localGetMessagesHandler?.HandleAsync(new GetRecordedMqttMessagesQuery());
		}

		/// <summary>
		/// Removes old messages based on the provided DateTimeOffset value.
		/// </summary>
		/// <param name="deleteMessagesOlderThan">DateTimeOffset before which messages will be deleted.</param>
		public Task PurgeOldMessages(DateTimeOffset deleteMessagesOlderThan)
		{
			// Only messages created before the given time are purged; later ones are kept.
			return _localPurgeMessagesCommandHandler?.HandleAsync(new PurgeMqttMessagesCommand { PurgeMessagesCreatedBefore = deleteMessagesOlderThan });
		}

		/// <summary>
		/// Records an MQTT message.
		/// </summary>
		/// <param name="message">MQTT Message.</param>
		public Task RecordMqttMessage(IMqttMessage message)
		{
			// Like the other members, this returns null when no handler is present; the message is
			// passed on without checks.
			return _localSaveMessageCommandHandler?.HandleAsync(new SaveMqttMessageCommand { MqttMessage = message });
		}

		/// <summary>
		/// Records a message sent over HTTP.
		/// </summary>
		/// <param name="message">MQTT Message.</param>
		public Task RecordHttpMessage(IMqttMessage message)
		{
			// Uses the same command type as MQTT recording, with IsHttp marking messages that went
			// over HTTP so statistics can tell them apart.
			return _localSaveMessageCommandHandler?.HandleAsync(new SaveMqttMessageCommand { MqttMessage = message, IsHttp = true });
		}
	}
}
