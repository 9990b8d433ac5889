/*
 * Shows an uncertified duty day's logs through the base tab view model and tells the caller,
 * through GetResult, whether the day was certified. Certify sets the result to true and closes the
 * page only after the certification service confirms. Going back sets false, which has no effect
 * once true is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;


namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class ReviewUncertifiedLogViewModel : BaseViewLogsTabViewModel,
        IViewModelFor<ReviewUncertifiedLogView>,
        IViewModelWithResult<bool>
    {
        /// <summary>
        /// Completed once only; TrySetResult turns later attempts into no-ops, so the first of
        /// certify or back decides what the awaiting caller gets.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
        private readonly ICertificationService _certificationService;

        public Task<bool> GetResult => _tcs.Task;
        public IDutyDay SelectedDutyDay
        {
            get;
            set;
        }

        public ICommand CertifyCommand { get; set; }

        public ReviewUncertifiedLogViewModel(IDriverLogService driverLogService,
            IHosRulesService hosRulesService,
            IDutyExemptionService exemptionService,
            ICertificationService certificationService,
            IMapper mapper) :
            base(driverLogService, hosRulesService, exemptionService, mapper)
        {
            _certificationService = certificationService;
            CertifyCommand = new LoggingCommand(Certify, "User tapped certify", this);
        }

        public void Init(IDutyDay dutyDay)
        {
            // Set before the base loads logs from the day start, because Certify later reads the
            // day's date from it.
            SelectedDutyDay = dutyDay;
            base.Init(dutyDay.DayStart);
        }

        private async void Certify()
        {
            // When confirmation returns false nothing completes, and the page stays open for a
            // retry or for back.
            if (await _certificationService.ConfirmCertify(SelectedDutyDay.DayStart.Date))
            {
                _tcs.TrySetResult(true);
                await Navigator.PopAsync(this);
            }
        }

        protected override void NavigateBack(object args)
        {
            // After a successful certify the result is already set and stays true.
            _tcs.TrySetResult(false);
            Navigator?.PopAsync(this);
        }
    }
}
