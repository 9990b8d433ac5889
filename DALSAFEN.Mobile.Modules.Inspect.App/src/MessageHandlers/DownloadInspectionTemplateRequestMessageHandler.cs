/*
 * Fetches an inspection form template by id when asked. Null messages, other actions and a
 * template id of 0 are skipped. Otherwise GetFormTemplateAsync is awaited and its result
 * discarded, so only the service's own handling of the fetch matters.
 */
using System;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Inspect.App.MessageHandlers
{
	internal class DownloadInspectionTemplateRequestMessageHandler : IMessageHandler
	{
		private readonly IFormTemplateService _formTemplateService;

		public DownloadInspectionTemplateRequestMessageHandler(IFormTemplateService formTemplateService)
		{
			_formTemplateService = formTemplateService;
		}

		public bool CanHandleAction(string action)
		{
			return action == DownloadInspectionTemplateRequestMessage.ActionName;
		}

		public async void HandleAction(IMessage message)
		{
			if (message is null)
				return;

			// This repeats the CanHandleAction check, so a message with another action passed in
			// directly is ignored.
			if (message.Action == DownloadInspectionTemplateRequestMessage.ActionName)
			{
				var downloadTemplateRequest = new DownloadInspectionTemplateRequestMessage(message);

				// A template id of 0 is treated as no template requested.
				if (downloadTemplateRequest.InspectionTemplateId != 0)
				{
					try
					{
						// The returned template is not used. The call is made only for what the
						// service does while fetching.
						await _formTemplateService.GetFormTemplateAsync(downloadTemplateRequest.InspectionTemplateId);
					}
					catch (Exception)
					{
						// Nothing is reported back, so a failed download is ignored here.
					}
				}

			}
		}


	}

}
