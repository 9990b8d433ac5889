/*
 * Lets the driver pick a motor carrier from the list service's carriers, sorted by name. The
 * previously cached carrier is moved to the top and marked, and a list with a single entry is
 * picked automatically. A tapped row is matched back to a known carrier by its USDOT number and
 * immediately runs the continue step. That step may ask the user to accept losing the vehicle
 * connection. It then clears the vehicle and trailer, sets and caches the carrier, and advances
 * the login checklist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{

    internal class SelectMotorCarrierViewModel : BaseViewModel, IViewModelFor<SelectMotorCarrierPage>
    {

        /// <summary>
        /// Raw carriers as loaded; Select looks rows up here by USDOT number, so a tap before
        /// loading finishes leaves SelectedCarrier null.
        /// </summary>
        private IEnumerable<IMotorCarrier> _knownCarriers;
        private readonly IMotorCarrierListService _motorCarrierListService;
        private readonly IDriverContextService _driverContext;
        private readonly IVehicleContextService _vehicleContext;
        private readonly IPopUpService _popUpService;
        private readonly ILoginCheckListService _loginCheckListService;
       private readonly IStateMachine _stateMachine;

        public IEnumerable<AvailableMotorCarrierViewModel> AvailableCarriers { get => GetValue<IEnumerable<AvailableMotorCarrierViewModel>>(); set => SetValue(value); }
        public IMotorCarrier SelectedCarrier { get => GetValue<IMotorCarrier>(); set => SetValue(value); }

        public bool IsSubmitting { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// Null when the driver context is null.
        /// </summary>
        public IMotorCarrier CurrentCarrier => _driverContext?.CurrentMotorCarrier;

        public ICommand ContinueCommand { get; set; }

        public ICommand SelectCarrierCommand { get; set; }

        public SelectMotorCarrierViewModel(
            IMotorCarrierListService motorCarrierListService,
            IDriverContextService driverContext,
            IVehicleContextService vehicleContext,
            IPopUpService popUpService,
            ILoginCheckListService loginCheckListService,
           IStateMachine stateMachine)
        {
            _motorCarrierListService = motorCarrierListService;
            _driverContext = driverContext;
            _vehicleContext = vehicleContext;
            _popUpService = popUpService;
            _loginCheckListService = loginCheckListService;
           _stateMachine = stateMachine;
            ContinueCommand = new LoggingCommand(Continue, "Motor Carrier selected", this);
            SelectCarrierCommand = new LoggingCommand<AvailableMotorCarrierViewModel>(Select, "User tapped on a carrier", this);
        }

        public override async void OnFirstAppearing()
        {
            IsLoading = true;
            // If the first load is null or empty, the code waits one second and retries once with
            // a remote refresh; the retry's result is not checked again, so a null list leaves
            // AvailableCarriers null.
            _knownCarriers = await _motorCarrierListService.GetAvailableMotorCarriersAsync();
            if (_knownCarriers == null || _knownCarriers.Count() == 0)
            {
                Log.Warning("Failed to load motor carriers, retrying");
                await Task.Delay(1000);
                _knownCarriers = await _motorCarrierListService.GetAvailableMotorCarriersAsync(refreshFromRemote: true);
            }
            // Each row shows the carrier name as Primary and keeps its USDOT number as Secondary,
            // the key used to match rows back to carriers.
            var carrierList = _knownCarriers?
                .OrderBy(carrier => carrier.Name)
                .Select(carrier => new AvailableMotorCarrierViewModel(carrier))
                .ToList();
            var previousCarrier = await _motorCarrierListService.GetCachedMotorCarrier();
            // The cached carrier is matched to a row by USDOT number, not by name or reference.
            var priorCarrier = carrierList?.FirstOrDefault(carrier => carrier?.Secondary == previousCarrier?.USDOTNo);
            if(priorCarrier != null)
            {
                // Moves the match to the front, e.g. sorted [A, B, C] with C cached becomes [C, A,
                // B].
                carrierList.Remove(priorCarrier);
                carrierList.Insert(0, priorCarrier);
                priorCarrier.IsSelected = true;
            }
            AvailableCarriers = carrierList;
            // Set from the cache even when no loaded row matched it, so Continue can still submit
            // that carrier.
            SelectedCarrier = previousCarrier;
            // With exactly one carrier, Select also runs ContinueCommand, so the screen advances
            // without a tap.
            if (AvailableCarriers?.Count() == 1)
            {
                Select(AvailableCarriers.First());
            }
            IsLoading = false;
        }

        /// <summary>
        /// Does nothing while SelectedCarrier is null, which is the case after tapping a row with
        /// no USDOT number.
        /// </summary>
        private async void Continue()
        {
            if (SelectedCarrier != null)
            {
                // The disconnect warning appears only when the current vehicle was not manually
                // selected; cancelling leaves the carrier unchanged.
                if (!_vehicleContext.CurrentVehicleWasManuallySelected)
                {
                    if (!await _popUpService.DisplayAlert(string.Empty, Strings.SelectCarrier_Popup_DisconnectWarning_Message, Strings.SelectCarrier_Popup_DisconnectWarning_Accept, Strings.SelectCarrier_Popup_DisconnectWarning_Cancel))
                    {
                        Log.Info("User aborted changing motor carrier, although it will drop the connection to their current asset");
                        return;
                    }
                    Log.Info("User accepted disconnecting from vehicle to change motor carrier");
                }
                Log.Info($"Carrier selection changed to {SelectedCarrier?.Name}");
                // The vehicle and trailer are cleared first; the driver context is then set, and
                // the carrier is cached so the next load puts it first.
                await _vehicleContext.ClearAndDisconnectVehicleAndTrailerAsync();
                IsSubmitting = true;
                await _driverContext.SetCurrentMotorCarrierAsync(SelectedCarrier);
                await _motorCarrierListService.SetCachedMotorCarrier(SelectedCarrier);
                await _loginCheckListService.AdvanceToNextItem(this);
                IsSubmitting = false;
            }
        }

        /// <summary>
        /// Back leaves through the state machine to the root menu rather than popping this page.
        /// </summary>
        protected override async void NavigateBack(object ignored)
        {
           await _stateMachine.TransitionToRootMenuAsync();
        }

        /// <summary>
        /// Clears every row's flag before marking the tapped one, so at most one row shows as
        /// selected.
        /// </summary>
        private void Select(AvailableMotorCarrierViewModel carrier)
        {
            foreach (var eachCarrier in AvailableCarriers)
            {
                eachCarrier.IsSelected = false;
            }
            SelectedCarrier = null;
            if (!string.IsNullOrEmpty(carrier?.Secondary))
            {
                var selectedCarrier = _knownCarriers?.FirstOrDefault(existing => existing.USDOTNo == carrier?.Secondary);
                SelectedCarrier = selectedCarrier;
                carrier.IsSelected = true;
            }
            // Runs regardless of whether a carrier was resolved; Continue ignores a null
            // SelectedCarrier.
            ContinueCommand.Execute(null);
        }


        /// <summary>
        /// One display row: Primary is the carrier name, Secondary its USDOT number, and IsSelected
        /// drives the highlight.
        /// </summary>
        public class AvailableMotorCarrierViewModel : BaseViewModel
        {
            public string Primary { get; set; }
            public string Secondary { get; set; }
            public bool IsSelected { get => GetValue<bool>(); set => SetValue(value); }

            public AvailableMotorCarrierViewModel(IMotorCarrier carrier)
            {
                Primary = carrier?.Name;
                Secondary = carrier?.USDOTNo;
            }
        }

    }
}
