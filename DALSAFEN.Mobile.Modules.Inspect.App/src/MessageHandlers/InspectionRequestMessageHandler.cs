/*
 * Starts an inspection from an incoming request. It builds a minimal asset from the message fields
 * and fills the shared inspect context with it. The context also receives the fetched form
 * template, the trailer number, the trip id, a reset completion flag and an inspection type
 * derived from the IsTrailer and IsPostTrip flags. All of this is set before any state transition.
 * With a template, the state machine moves to BeginNewInspectionState. Without one, it logs,
 * transitions to PerformInspectionState, shows a not-found alert and then transitions back to the
 * previous state.
 */
using System;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.App.States;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Mobile.Modules.Inspect.App.MessageHandlers
{
	internal class InspectionRequestMessageHandler : IMessageHandler
	{
		private IStateMachine _stateMachine;
		private IFormTemplateService _formTemplateService;
		private IInspectContextAccessor _inspectionContextAccessor;
		private IPopUpService _popupService;

		public InspectionRequestMessageHandler(IStateMachine stateMachine,
			IFormTemplateService formTemplateService,
			IInspectContextAccessor inspectContextAccessor,
			IPopUpService popupService)
		{
			_stateMachine = stateMachine;
			_formTemplateService = formTemplateService;
			_inspectionContextAccessor = inspectContextAccessor;
			_popupService = popupService;
		}

		public bool CanHandleAction(string action)
		{
			return action == InspectionRequestMessage.ActionName;
		}

		public async void HandleAction(IMessage message)
		{
			if (message?.Action == InspectionRequestMessage.ActionName)
			{
				var inspectionMessage = new InspectionRequestMessage(message);

				// Requests without a core asset id only log a warning and leave the context
				// unchanged.
				if (inspectionMessage?.CoreAsssetId != null)
				{
					// Only the core id, name and branch come from the message. Every other asset
					// field is fixed by HOS_Asset.
					var targetAsset = new HOS_Asset() { CoreAssetId = inspectionMessage.CoreAsssetId.Value, Name = inspectionMessage.AssetName, BranchText = inspectionMessage.BranchName };

					// Save resolved values to InspectContextAccessor
					_inspectionContextAccessor.SelectedAsset = targetAsset;
					// The asset is already stored before this await, so the context is partly
					// updated while the template is being fetched.
					_inspectionContextAccessor.SelectedFormTemplate = await _formTemplateService.GetFormTemplateAsync(inspectionMessage.InspectionTemplateId);
					_inspectionContextAccessor.TrailerNumber = inspectionMessage.TrailerNumber;
					// This clears the completion flag left from any earlier inspection, so the new
					// one starts as not complete.
					_inspectionContextAccessor.InspectionComplete = false;
					_inspectionContextAccessor.HoursOfServiceAssetTripId = inspectionMessage.HoursOfServiceAssetTripId;

					// IsTrailer with IsPostTrip maps to the trailer post-trip type; without it, to
					// trailer pre-trip. The download handler decodes these types back to the same
					// flags.
					if (inspectionMessage.IsTrailer)
					{
						if (inspectionMessage.IsPostTrip)
						{
							_inspectionContextAccessor.InspectionType = DvirInspectionType.PostTripTrailer;
						}
						else
						{
							_inspectionContextAccessor.InspectionType = DvirInspectionType.PreTripTrailer;
						}
					}
					else if (inspectionMessage.IsPostTrip)
					{
						_inspectionContextAccessor.InspectionType = DvirInspectionType.PostTripVehicle;
					}
					else
					{
						_inspectionContextAccessor.InspectionType = DvirInspectionType.PreTripVehicle;
					}

					// The template result alone decides which path is taken. The inspection type
					// is set on both paths.
					if (_inspectionContextAccessor.SelectedFormTemplate != null)
					{
						await _stateMachine.TransitionToAsync<BeginNewInspectionState>();
					}
					else
					{
						Log.Error(
							$"Failed to find inspection template {inspectionMessage.InspectionTemplateId} - skipping inspection");

						// This transition happens before the alert, so the alert appears over
						// PerformInspectionState. TransitionToPreviousAsync then leaves that state
						// again.
						await _stateMachine.TransitionToAsync<PerformInspectionState>();


						await _popupService.DisplayAlert(Strings.Inspection_Form_NotFound_Title,
							Strings.Inspection_Form_NotFound_Text, Strings.Inspection_Form_NotFound_Ok);

						await _stateMachine.TransitionToPreviousAsync(true);
					}
				}
				else
				{
					Log.Warning("Received an HOS inspection request without a core asset ID");
				}
			}
		}

		/// <summary>
		/// Implements IAsset with fixed values: Id 0, empty strings for serial, description, VIN
		/// and plate, and null image and readings. Retrieved returns the current time each time it
		/// is read.
		/// </summary>
		private class HOS_Asset : IAsset
		{
			public int Id => 0;
			public Guid CoreAssetId { get; set; }
			public string Name { get; set; }
			public string SerialNumber => string.Empty;
			public string Description => string.Empty;
			public string ImageUrl => null;
			public string BranchText { get; set; }
			public string VIN => string.Empty;
			public string Plate => string.Empty;
			public DateTimeOffset Retrieved => DateTimeOffset.Now;
			public double? Odometer => null;
			public double? EngineHours => null;
		}
	}
}
