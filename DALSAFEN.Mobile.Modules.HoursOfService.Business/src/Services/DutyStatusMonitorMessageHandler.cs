/*
 * Routes incoming framework messages about engine readings and ignition changes to the duty status
 * monitoring service. CanHandleAction lets the dispatcher choose this handler by action string.
 * HandleAction then checks the action again and casts the message to the matching generic
 * AssetMessage before passing its source and payload on.
 */
using System;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
	public class DutyStatusMonitorMessageHandler : IMessageHandler
	{
		private IDutyStatusMonitoringService _dutyStatusMonitoringService;

		/// <summary>
		/// Actions are compared as whole strings, so the action set on a message must equal one of
		/// these constants exactly.
		/// </summary>
		private const string _engineMessageAction = "AssetMessage<DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IEngineControlModuleReading>";
		private const string _ignitionMessageAction = "AssetMessage<DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IIgnitionStateChangeMessage>";
		private readonly string[] _supportedMessages = { _engineMessageAction, _ignitionMessageAction };

		public DutyStatusMonitorMessageHandler(IDutyStatusMonitoringService dutyStatusMonitoringService)
		{
			_dutyStatusMonitoringService = dutyStatusMonitoringService;
		}
		

		public bool CanHandleAction(string action) => _supportedMessages.Contains(action);

		public void HandleAction(IMessage message)
		{
			// A message whose action matches but whose runtime type is not the expected
			// AssetMessage falls through to the ignition check and is then ignored; null messages
			// are ignored as well.
			if (message?.Action == _engineMessageAction)
				if (message is AssetMessage<IEngineControlModuleReading> assetMessage)
				{
					_dutyStatusMonitoringService.ProcessNewEngineReadingAsync(assetMessage.Source, assetMessage.Message);
					return;
				}
			if (message?.Action == _ignitionMessageAction)
				if (message is AssetMessage<IIgnitionStateChangeMessage> assetMessage)
					_dutyStatusMonitoringService.ProcessNewIgnitionReadingAsync(assetMessage.Source, assetMessage.Message);
		}
	}
}
