using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups
{
    /// <summary>
    /// Sends the driver's logs of the inspection window (today and the days before it that the
    /// rule set's week covers) to the FMCSA, by e-mail or web service as the caller chose.
    /// </summary>
    internal class SubmitFmcsaLogsViewModel : BaseViewModel, IViewModelFor<SubmitFmcsaLogsPage>
    {
        private readonly IDutyDayService _dutyDayService;
        private readonly IHosRulesService _hosRulesService;

        /// <summary>
        /// Set by the caller: true sends through e-mail, false through the web service.
        /// </summary>
        public bool ViaEmail { get; set; }

        public DateTime SelectedDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value);
        }

        public string Comment
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Null until a submission has finished, then whether it succeeded.
        /// </summary>
        public bool? SendResult
        {
            get => GetValue<bool?>();
            set => SetValue(value, additionalPropertyInvalidations: new[] { nameof(SendSucceeded), nameof(SendFailed) });
        }

        public bool SendSucceeded => SendResult == true;
        public bool SendFailed => SendResult == false;

        public ICommand SubmitCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public SubmitFmcsaLogsViewModel(IDutyDayService dutyDayService, IHosRulesService hosRulesService)
        {
            _dutyDayService = dutyDayService;
            _hosRulesService = hosRulesService;

            SubmitCommand = new LoggingCommand(Submit, "User submitted logs to FMCSA", this);
            CancelCommand = new LoggingCommand(Cancel, "User closed submit logs to FMCSA", this);

            SelectedDate = DateTime.Today;
        }

        private async void Submit()
        {
            if (IsLoading)
                return;

            IsLoading = true;
            try
            {
                var weekDays = _hosRulesService.GetCurrentRuleSet()?.WeekDurationDays ?? 8;
                var end = DateTimeOffset.Now;
                var start = new DateTimeOffset(SelectedDate.Date, end.Offset).AddDays(-(weekDays - 1));
                SendResult = await _dutyDayService.SumbitLogsToFMCSA(start, end, ViaEmail, Comment);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                SendResult = false;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void Cancel()
        {
            await Navigator.PopAsync(this);
        }
    }
}
