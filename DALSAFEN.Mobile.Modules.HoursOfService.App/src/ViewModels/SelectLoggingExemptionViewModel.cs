using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    /// <summary>
    /// Lets the driver choose between no logging exemption and the 150 air-mile exemption for the
    /// current shift; a changed choice is recorded in the driver's log on Next.
    /// </summary>
    internal class SelectLoggingExemptionViewModel : BaseViewModel, IViewModelFor<SelectLoggingExemptionPage>, IHandleBackNavigation
    {
        private readonly IDriverLogService _driverLogService;
        private HosLoggingExemption _currentExemption;

        public HosLoggingExemption SelectedExemption
        {
            get => GetValue<HosLoggingExemption>();
            set => SetValue(value, additionalPropertyInvalidations: new[] { nameof(NoExemptionSelected), nameof(AirMile150ExemptionSelected) });
        }

        public bool NoExemptionSelected => SelectedExemption == HosLoggingExemption.None;
        public bool AirMile150ExemptionSelected => SelectedExemption == HosLoggingExemption.AirMile150;

        public ICommand SelectNoExemptionCommand { get; set; }
        public ICommand SelectAirMile150ExemptionCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public SelectLoggingExemptionViewModel(IDriverLogService driverLogService)
        {
            _driverLogService = driverLogService;

            SelectNoExemptionCommand = new LoggingCommand(() => SelectedExemption = HosLoggingExemption.None, "User selected no logging exemption", this);
            SelectAirMile150ExemptionCommand = new LoggingCommand(() => SelectedExemption = HosLoggingExemption.AirMile150, "User selected 150 air-mile logging exemption", this);
            NextCommand = new LoggingCommand(Next, "User confirmed logging exemption", this);
        }

        public override async void OnFirstAppearing()
        {
            base.OnFirstAppearing();

            IsLoading = true;
            _currentExemption = await _driverLogService.GetCurrentLoggingExemptionAsync();
            SelectedExemption = _currentExemption;
            IsLoading = false;
        }

        private async void Next()
        {
            if (IsLoading)
                return;

            // Only a change is recorded, so confirming the current exemption adds nothing to the
            // log.
            if (SelectedExemption != _currentExemption)
            {
                IsLoading = true;
                try
                {
                    await _driverLogService.RecordLoggingExemptionChangeAsync(SelectedExemption, null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    IsLoading = false;
                }
            }

            await Navigator.PopAsync(this);
        }

        /// <summary>
        /// Back (the page's button and the phone's) pops through the navigator, so the Status tab is told it shows again.
        /// </summary>
        protected override async void NavigateBack(object args)
        {
            await Navigator.PopAsync(this);
        }
    }
}
