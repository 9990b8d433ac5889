using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    /// <summary>
    /// Picks the trailer pulled by the vehicle chosen on the scan screen, from the carrier's
    /// trailers or typed by hand, and stores vehicle and trailer together in the vehicle context.
    /// </summary>
    internal class TrailerEntryViewModel : BaseViewModel,
        IViewModelFor<TrailerEntryView>, IHandleBackNavigation,
        IRedirectOnComplete
    {
        #region Class Members

        private readonly IMotorCarrierVehicleListService _fleetService;
        private readonly IVehicleContextService _vehicleContextService;

        private IEnumerable<IMotorCarrierAsset> _knownTrailers;
        private IMotorCarrierAsset _selectedTrailer;

        #endregion // Class Members

        #region Properties

        public Action<IRedirectOnComplete> OverrideOnComplete { get; set; }

        /// <summary>
        /// The vehicle chosen on the scan screen; it is stored together with the trailer.
        /// </summary>
        public IMotorCarrierVehicle ConnectedVehicle { get; set; }

        public bool DisplayHeader
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsManualEntry
        {
            get => GetValue<bool>();
            set => SetValue(value, additionalPropertyInvalidations: new[] { nameof(CanSelectManualEntry), nameof(AllowSave) });
        }

        public bool CanSelectManualEntry => !IsManualEntry;

        public bool IsConnecting
        {
            get => GetValue<bool>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(AllowSave));
        }

        public string FilterText
        {
            get => GetValue<string>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(FilteredKnownTrailers));
        }

        public IEnumerable<IMotorCarrierAsset> FilteredKnownTrailers
        {
            get
            {
                if (String.IsNullOrWhiteSpace(FilterText))
                {
                    return _knownTrailers?.OrderBy(trailer => trailer?.Name)
                                          .ToList();
                }

                var lowerCaseSearchText = FilterText.ToLowerInvariant();

                return _knownTrailers?.Where(trailer => trailer?.Name?.ToLowerInvariant()?.Contains(lowerCaseSearchText) == true)
                                      .OrderBy(trailer => trailer?.Name)
                                      .ToList();
            }
        }

        public string TrailerNumber
        {
            get => GetValue<string>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(AllowSave));
        }

        public bool AllowSave => !IsConnecting && (_selectedTrailer != null || (IsManualEntry && !String.IsNullOrWhiteSpace(TrailerNumber)));

        public ICommand RequestManualEntryCommand { get; set; }
        public ICommand SelectTrailerCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public ICommand FilterFocusedCommand { get; set; }
        public ICommand FilterUnfocusedCommand { get; set; }

        #endregion // Properties

        #region Constructor

        public TrailerEntryViewModel(IMotorCarrierVehicleListService fleetService,
                                     IVehicleContextService vehicleContextService)
        {
            _fleetService = fleetService;
            _vehicleContextService = vehicleContextService;

            RequestManualEntryCommand = new LoggingCommand(RequestManualEntry, "User chose to enter the trailer by hand", this);
            SelectTrailerCommand = new LoggingCommand<IMotorCarrierAsset>(SelectTrailer, "User selected a trailer", this);
            NextCommand = new LoggingCommand(NextAsync, "User tapped next on trailer entry", this);
            SkipCommand = new LoggingCommand(SkipAsync, "User skipped trailer entry", this);
            FilterFocusedCommand = new LoggingCommand(() => DisplayHeader = false, "User focused on trailer filter", this);
            FilterUnfocusedCommand = new LoggingCommand(() => DisplayHeader = true, "User unfocused trailer filter", this);

            DisplayHeader = true;
        }

        #endregion // Constructor

        #region BaseViewModel

        public override async void OnFirstAppearing()
        {
            base.OnFirstAppearing();

            IsLoading = true;
            try
            {
                _knownTrailers = (await _fleetService.GetCurrentMotorCarrierTrailersAsync())?.ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // With no trailers to pick from, the number is typed by hand.
            if (_knownTrailers?.Any() != true)
                IsManualEntry = true;

            OnPropertyChanged(nameof(FilteredKnownTrailers));
            IsLoading = false;
        }

        #endregion // BaseViewModel

        #region Methods

        private void RequestManualEntry()
        {
            _selectedTrailer = null;
            // What was typed in the filter is a good start for the trailer number.
            TrailerNumber = FilterText;
            IsManualEntry = true;
        }

        private void SelectTrailer(IMotorCarrierAsset trailer)
        {
            _selectedTrailer = trailer;
            OnPropertyChanged(nameof(AllowSave));

            // Choosing a trailer moves on straight away, as choosing a vehicle does.
            NextCommand.Execute(null);
        }

        private async void NextAsync()
        {
            if (!AllowSave)
                return;

            IsConnecting = true;
            try
            {
                if (_selectedTrailer != null && !IsManualEntry)
                    await _vehicleContextService.SetCurrentVehicleAndTrailerAsync(ConnectedVehicle, _selectedTrailer);
                else
                    await _vehicleContextService.SetCurrentVehicleAndTrailerAsync(ConnectedVehicle, TrailerNumber?.Trim());
            }
            finally
            {
                IsConnecting = false;
            }

            Complete();
        }

        private async void SkipAsync()
        {
            // Skipping keeps the chosen vehicle and pulls no trailer.
            await _vehicleContextService.SetCurrentVehicleAndTrailerAsync(ConnectedVehicle, (IMotorCarrierAsset)null);

            Complete();
        }

        private void Complete()
        {
            if (OverrideOnComplete != null)
                OverrideOnComplete.Invoke(this);
            else
                Navigator.PopAsync(this);
        }

        protected override async void NavigateBack(object args)
        {
            // In manual mode, back returns to the trailer list when there is one.
            if (IsManualEntry && _knownTrailers?.Any() == true)
            {
                IsManualEntry = false;
            }
            else
            {
                await Navigator.PopAsync(this);
            }
        }

        #endregion // Methods
    }
}
