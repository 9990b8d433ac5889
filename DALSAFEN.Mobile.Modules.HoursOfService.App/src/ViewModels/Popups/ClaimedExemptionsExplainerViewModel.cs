using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups
{
    /// <summary>
    /// Explains the duty exceptions claimed in the current shift: what each does, when it was
    /// claimed and the driver's comment.
    /// </summary>
    internal class ClaimedExemptionsExplainerViewModel : BaseViewModel, IViewModelFor<ClaimedExemptionsExplainer>
    {
        private readonly IDutyExceptionService _dutyExceptionService;
        private readonly IDriverLogService _driverLogService;

        public IEnumerable<IClaimedShiftDutyException> HosRuleExceptions
        {
            get => GetValue<IEnumerable<IClaimedShiftDutyException>>();
            set => SetValue(value);
        }

        public ICommand CloseCommand { get; set; }

        public ClaimedExemptionsExplainerViewModel(IDutyExceptionService dutyExceptionService, IDriverLogService driverLogService)
        {
            _dutyExceptionService = dutyExceptionService;
            _driverLogService = driverLogService;

            CloseCommand = new LoggingCommand(Close, "User closed claimed exceptions", this);
        }

        public override async void OnFirstAppearing()
        {
            base.OnFirstAppearing();

            try
            {
                var shiftStart = await _driverLogService.GetLastShiftResetTimeAsync();
                var claimed = await _dutyExceptionService.GetClaimedShiftDutyExceptions(shiftStart, DateTimeOffset.Now);
                HosRuleExceptions = claimed?.OrderBy(exception => exception.Timestamp).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private async void Close()
        {
            await Navigator.PopAsync(this);
        }
    }
}
