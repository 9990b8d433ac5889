/*
 * Drives a screen where the driver picks a vehicle, either from a live scan for nearby vehicles
 * or, in manual mode, from the carrier's fleet list filtered by text. OnAppearing waits for
 * scanning permissions, starts a scan that feeds VehicleDiscovered into DiscoveredVehicles, and
 * loads the fleet into _knownVehicles. Selecting a vehicle clears every other selection and runs
 * NextAsync, which connects to a scanned vehicle or accepts a fleet vehicle without connecting,
 * then pushes the trailer entry page. Skip and back navigation switch between scan and manual
 * modes, and Complete either hands control to OverrideOnComplete or pops the page. The shared
 * _cancelScanTokenSource lets Skip, back and Next stop a running scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;

using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    /// <summary>
    /// View model for the vehicle selection page; it also handles back navigation itself and can be
    /// redirected on completion by a caller.
    /// </summary>
    internal class VehicleScanViewModel : BaseViewModel,
        IViewModelFor<VehicleScanPage>, IHandleBackNavigation,
        IRedirectOnComplete
    {
        #region Class Members

        /// <summary>
        /// Replaced on each rescan after the previous one is cancelled and disposed; Skip,
        /// NavigateBack and NextAsync only cancel it, which ends the awaited scan in RescanAsync.
        /// </summary>
        private CancellationTokenSource _cancelScanTokenSource;

        private readonly IVehicleScanner _vehicleScanner;
        private readonly IPopUpService _popUpService;
        private readonly IDriverContextService _driverContextService;
        private readonly IMotorCarrierVehicleListService _fleetService;
        private readonly IVehicleContextService _vehicleContextService;

        /// <summary>
        /// Fleet vehicles wrapped for selection; stays null until OnAppearing loads a non-empty
        /// fleet, so every reader uses null-conditional access.
        /// </summary>
        private IEnumerable<SelectableMotorCarrierVehicle> _knownVehicles;

        #endregion // Class Members

        #region Properties

        /// <summary>
        /// When set, Complete calls this instead of popping the page; NextAsync also checks it to
        /// decide whether the trailer page pops itself.
        /// </summary>
        public Action<IRedirectOnComplete> OverrideOnComplete { get; set; }
        public Action SkippedAssetSelectionCallback { get; set; }

        public ObservableCollection<SelectableMotorCarrierVehicle> DiscoveredVehicles
        {
            get => GetValue<ObservableCollection<SelectableMotorCarrierVehicle>>();
            set => SetValue(value);
        }

        public bool IsConnecting
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsManualSelection
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Builds a new list on each read, sorted by name; with filter text, matching ignores case,
        /// so "tr" matches "TRUCK 12". Returns null while no fleet is loaded.
        /// </summary>
        public IEnumerable<SelectableMotorCarrierVehicle> FilteredKnownVehicles
        {
            get
            {
                if (String.IsNullOrWhiteSpace(FilterText))
                {
                    return _knownVehicles?.OrderBy(asset => asset?.Primary)
                                          .ToList();
                }

                var lowerCaseSearchText = FilterText?.ToLower();

                return _knownVehicles?.Where(asset => asset?.Primary?.ToLowerInvariant()?.Contains(lowerCaseSearchText) == true)
                                      .OrderBy(asset => asset?.Primary)
                                      .ToList();
            }
        }

        public string FilterText
        {
            get => GetValue<string>();
            // Invalidating FilteredKnownVehicles makes the bound fleet list re-filter on every
            // keystroke.
            set => SetValue(value, additionalPropertyInvalidations: "FilteredKnownVehicles");
        }

        public bool DisplayHeader
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Looks only at DiscoveredVehicles, so a fleet vehicle chosen in manual mode leaves this
        /// false.
        /// </summary>
        public bool VehicleIsSelected => DiscoveredVehicles?.Any(vehicle => vehicle.IsSelected) == true;

        public ICommand RescanCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public ICommand SkipCommand { get; set; }

        public ICommand SelectVehicleCommand { get; set; }

        public ICommand FilterFocusedCommand { get; set; }
        public ICommand FilterUnfocusedCommand { get; set; }

        #endregion // Properties

        #region Constructor

        public VehicleScanViewModel(IVehicleScanner vehicleScanner,
                                    IPopUpService popUpService,
                                    IDriverContextService driverContextService,
                                    IMotorCarrierVehicleListService fleetService,
                                    IVehicleContextService vehicleContextService)
        {
            _vehicleScanner = vehicleScanner;
            _popUpService = popUpService;
            _driverContextService = driverContextService;
            _fleetService = fleetService;
            _vehicleContextService = vehicleContextService;

            DiscoveredVehicles = new ObservableCollection<SelectableMotorCarrierVehicle>();

            // Adds and clears raise VehicleIsSelected, since the computed property has no setter
            // to notify; an item's IsSelected change is not a collection change, so SelectVehicle
            // raises it itself.
            DiscoveredVehicles.CollectionChanged += (s, e) => OnPropertyChanged(nameof(VehicleIsSelected));

            RescanCommand = new LoggingCommand(
                execute: RescanAsync,
                message: "User hit BT rescan button",
                sender: this);

            NextCommand = new LoggingCommand(
                execute: NextAsync, 
                message: "User tapped next",
                sender: this);

            SkipCommand = new LoggingCommand(
                execute: Skip,
                message: "User skipped BLE connection",
                sender: this);

            SelectVehicleCommand = new LoggingCommand<SelectableMotorCarrierVehicle>(
                execute: SelectVehicle,
                message: "User attempting to connect to vehicle",
                sender: this);

            // The header is hidden while the filter entry has focus and shown again when it loses
            // focus.
            FilterFocusedCommand = new LoggingCommand(
                execute: () => DisplayHeader = false,
                message: "User focused on text entry",
                sender: this);

            FilterUnfocusedCommand = new LoggingCommand(
                execute: () => DisplayHeader = true,
                message: "User unfocused text entry",
                sender: this);

            // Starting with IsLoading true makes RescanAsync ignore the rescan command until
            // OnAppearing clears it.
            IsLoading = true;
            DisplayHeader = true;
        }

        #endregion // Constructor

        #region BaseViewModel

        /// <summary>
        /// In manual mode the scan and fleet load are skipped and only the filtered list is
        /// refreshed. Otherwise RescanAsync is not awaited, so it returns at its first await and
        /// the fleet loads while the scan runs.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            if(!IsManualSelection)
            {
                IsLoading = false;

                await EnsureVehicleScanningPermissions();

                // Start scanning
                RescanAsync();

                var fleet = await _fleetService.GetCurrentMotorCarrierFleetAsync();

                // A null or empty fleet leaves _knownVehicles unchanged.
                if (fleet?.Any() == true)
                {
                    _knownVehicles = fleet?.Select(v => new SelectableMotorCarrierVehicle(v, _driverContextService?.CurrentMotorCarrier?.Name))
                                           .ToList();
                }
            }

            OnPropertyChanged(nameof(FilteredKnownVehicles));
        }

        #endregion // BaseViewModel

        #region Methods

        /// <summary>
        /// On a physical device the request repeats until the scanner reports permissions enabled,
        /// holding OnAppearing at this point; virtual devices skip the check.
        /// </summary>
        private async Task EnsureVehicleScanningPermissions()
        {
            if (DeviceInfo.DeviceType != DeviceType.Virtual)
            {
                // Wait for Asset scanning permissions to be enabled when not in virtual mode
                while (true)
                {
                    var enabled = await _vehicleScanner.TryEnableScanningPermissionsAsync();

                    if (enabled)
                        break;
                }
            }
        }

        /// <summary>
        /// Ignored while a scan is running. Cancels any earlier scan, clears results, and listens
        /// for discoveries only while ScanForAssets runs; errors are logged, and IsLoading is
        /// cleared in finally so the rescan command works again.
        /// </summary>
        private async void RescanAsync()
        {
            if (IsLoading) return;

            try
            {
                _cancelScanTokenSource?.Cancel();
                _cancelScanTokenSource?.Dispose();
                _cancelScanTokenSource = new CancellationTokenSource();

                IsLoading = true;

                DiscoveredVehicles.Clear();

                // Add handler
                _vehicleScanner.VehicleDiscovered += VehicleDiscovered;

                // Start scanning and wait for work to complete or be cancelled
                await _vehicleScanner.ScanForAssets(_cancelScanTokenSource.Token);

                // Remove handler
                _vehicleScanner.VehicleDiscovered -= VehicleDiscovered;

                OnPropertyChanged(nameof(DiscoveredVehicles));
                OnPropertyChanged(nameof(VehicleIsSelected));
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// In scan mode, clears the selection, stops the scan and switches to manual mode. In
        /// manual mode with no scanned vehicle selected, clears the current vehicle, keeping the
        /// trailer when one with a non-empty CoreAssetId is set, runs the skip callback and
        /// completes.
        /// </summary>
        private void Skip()
        {
            if (!IsManualSelection)
            {
                if (VehicleIsSelected)
                {
                    // FirstOrDefault cannot return null here because VehicleIsSelected has just
                    // confirmed a selected item.
                    DiscoveredVehicles.FirstOrDefault(asset => asset.IsSelected).IsSelected = false;
                }

                _cancelScanTokenSource?.Cancel();

                IsManualSelection = true;
            }
            else
            {
                if (!VehicleIsSelected)
                {
                    if (_vehicleContextService.CurrentTrailer != null &&
                        _vehicleContextService.CurrentTrailer.CoreAssetId != Guid.Empty)
                        _vehicleContextService.SetCurrentVehicleAsync(null);
                    else
                        _vehicleContextService.SetCurrentVehicleAndTrailerAsync(null, (string)null);

                    SkippedAssetSelectionCallback?.Invoke();
                }

                Complete(null);
            }
        }
        
        /// <summary>
        /// In manual mode back returns to the scan view without leaving the page; otherwise it
        /// stops the scan, drops the skip callback so it cannot fire later, and pops the page.
        /// </summary>
        protected override async void NavigateBack(object args)
        {
            if (IsManualSelection)
                IsManualSelection = false;
            else
            {
                Log.Verbose($"[{(GetType())?.Name}] User tapped back while on BT rescan screen");

                _cancelScanTokenSource?.Cancel();

                SkippedAssetSelectionCallback = null;

                await Navigator.PopAsync(this);
            }
        }

        /// <summary>
        /// The source argument is not used. The override runs before the skip callback is dropped,
        /// and the page pops only when no override is set.
        /// </summary>
        private void Complete(IRedirectOnComplete source = null)
        {
            OverrideOnComplete?.Invoke(this);

            SkippedAssetSelectionCallback = null;

            if (OverrideOnComplete == null)
                Navigator.PopAsync(this);
        }

        /// <summary>
        /// A selected scanned vehicle takes precedence over a selected fleet vehicle; IsConnecting
        /// blocks a second attempt while one is in progress.
        /// </summary>
        private async void NextAsync()
        {
            var selectedVehicle = DiscoveredVehicles.FirstOrDefault(x => x.IsSelected)
                               ?? _knownVehicles?.FirstOrDefault(x => x.IsSelected);

            if (selectedVehicle == null || IsConnecting)
                return;

            // The scan stops before connecting. Source is compared by reference with both the
            // scanner's connected vehicle and the current vehicle, and when both match the page
            // completes without reconnecting.
            _cancelScanTokenSource?.Cancel();

            // If the user selecte the currently connected vehicle, just finish
            if (_vehicleScanner.ConnectedVehicle == selectedVehicle.Source &&
                _vehicleContextService.CurrentVehicle == selectedVehicle.Source)
            {
                Log.Info($"Vehicle {_vehicleScanner?.ConnectedVehicle?.Name} already selected and connected");

                Complete(null);
            }
            else
            {
                var connectedOK = false;
                // True means the vehicle came from the scan and needs a connection; false means a
                // fleet vehicle accepted without one.
                var vehicleDiscovery = DiscoveredVehicles.Contains(selectedVehicle);

                IsConnecting = true;

                if (vehicleDiscovery)
                    connectedOK = await _vehicleScanner.ConnectToVehicle(selectedVehicle.Source);

                // Connected scanned vehicle: the trailer page gets the scanner's vehicle. Fleet
                // vehicle: it gets Source. Failed connection: an alert is shown instead.
                if (connectedOK || !vehicleDiscovery)
                {
                    if (connectedOK)
                        Log.Info($"User connected to {_vehicleScanner?.ConnectedVehicle?.Name}");
                    else
                        Log.Info($"User manually selected vehicle: {selectedVehicle.Source.Name} [{selectedVehicle.Source.Id}]");

                    // Defaults to this page's Complete, so with an override set the override
                    // handles the flow; without one the trailer page pops itself and then Complete
                    // pops this page.
                    Action<IRedirectOnComplete> trailerSelectedCallback = Complete;

                    // Navigate to Trailer entry page
                    await Navigator.PushAsync<TrailerEntryViewModel>(vm =>
                    {
                        if (OverrideOnComplete == null)
                            trailerSelectedCallback = (source) =>
                            {
                                vm.Navigator.PopAsync(vm);
                                Complete();
                            };

                        vm.OverrideOnComplete = trailerSelectedCallback;

                        if (connectedOK)
                            vm.ConnectedVehicle = _vehicleScanner?.ConnectedVehicle;
                        else
                            vm.ConnectedVehicle = selectedVehicle.Source;
                    });
                }
                else
                {
                    // The message names the scanner's connected vehicle, not the selected one.
                    Log.Info($"User could not connect to {_vehicleScanner?.ConnectedVehicle?.Name}");

                    await _popUpService.DisplayAlert(
                        title: Strings.DiscoverAssets_ConnectionFailed_Popup_Title,
                        message: string.Format(format: Strings.DiscoverAssets_ConnectionFailed_Popup_Message_Format, 
                                               arg0: selectedVehicle?.Primary),
                        cancel: Strings.DiscoverAssets_Button_Confirm);
                }

                IsConnecting = false;
            }
        }

        /// <summary>
        /// Clears selection in both lists so at most one vehicle is selected, then runs Next at
        /// once, so a tap starts the connection. With null nothing is selected and NextAsync
        /// returns early.
        /// </summary>
        private void SelectVehicle(SelectableMotorCarrierVehicle selectedVehicle)
        {
            foreach (var existingVehicle in DiscoveredVehicles)
                existingVehicle.IsSelected = false;

            if (_knownVehicles?.Any() == true)
                foreach (var existingVehicle in _knownVehicles)
                    existingVehicle.IsSelected = false;

            if (selectedVehicle != null)
                selectedVehicle.IsSelected = true;

            OnPropertyChanged(nameof(VehicleIsSelected));

            NextCommand.Execute(null);
        }

        /// <summary>
        /// Duplicates are dropped by SerialNumber, and a new entry starts selected when its Id
        /// matches the scanner's connected vehicle, so a rescan shows the current connection as
        /// chosen.
        /// </summary>
        private void VehicleDiscovered(IMotorCarrierVehicle vehicle)
        {
            if (vehicle != null &&
                DiscoveredVehicles.All(existing => existing?.Source?.SerialNumber != vehicle?.SerialNumber))
            {
                DiscoveredVehicles.Add(new SelectableMotorCarrierVehicle(vehicle, _driverContextService?.CurrentMotorCarrier?.Name)
                {
                    IsSelected = (vehicle?.Id == _vehicleScanner.ConnectedVehicle?.Id)
                });

                OnPropertyChanged(nameof(DiscoveredVehicles));
            }
        }
        
        #endregion // Methods

        #region Subclasses

        /// <summary>
        /// Wraps a vehicle with a bindable selection flag; Primary is the vehicle name and
        /// Secondary the text passed in, here the carrier name.
        /// </summary>
        internal class SelectableMotorCarrierVehicle
            : BaseViewModel
        {
            public IMotorCarrierVehicle Source { get; set; }

            public string Primary => Source?.Name;
            public string Secondary { get; set; }

            public bool IsSelected
            {
                get => GetValue<bool>();
                set => SetValue(value);
            }

            public SelectableMotorCarrierVehicle() : this(null, null) {}

            public SelectableMotorCarrierVehicle(IMotorCarrierVehicle vehicle, string secondary)
            {
                Source = vehicle;
                Secondary = secondary;
            }
        }

        #endregion // Subclasses
    }
}
