/*
 * Shows the log entries of one uncertified duty day and lets the driver certify it. Init stores
 * the day and passes its start to the base class's Init. Certify later hands that same stored day
 * to the certification service. EntriesWithExemptions is a sorted, mapped view of the base
 * Entries, and its change notice is chained to Entries in OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UncertifiedLogsDetailsViewModel : BaseViewLogsTabViewModel, IViewModelFor<UncertifiedLogsDetailsPage>
    {
        #region Members
        
        private IDutyDay _selectedDutyDay;
        private readonly ICertificationService _certificationService;

        public ICommand CertifyCommand { get; set; }

        public UncertifiedLogsDetailsViewModel(
            IDriverLogService driverLogService,
            IHosRulesService hosRulesService,
            IDutyExemptionService exemptionService,
            ICertificationService certificationService,
            IMapper mapper
            ) : base(driverLogService, hosRulesService, exemptionService, mapper)
        {
            _certificationService = certificationService;
            CertifyCommand = new LoggingCommand(Certify, "User tapped certify", this);
        }

        /// <summary>
        /// Init must run before Certify, which relies on _selectedDutyDay. The dutyDay argument
        /// must not be null, because DayStart is read from it.
        /// </summary>
        public void Init(IDutyDay dutyDay)
        {
            _selectedDutyDay = dutyDay;
            Init(dutyDay.DayStart);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The value is rebuilt on every read: entries are ordered by EventOccurredOn, and each one
        /// is mapped to a display object with PostMapConvert applied after mapping. It is null
        /// while Entries is null.
        /// </summary>
        public IEnumerable<DriverLogEntryDisplay> EntriesWithExemptions => Entries?.OrderBy(x => x.EventOccurredOn).Select(x => _mapper.Map<DriverLogEntryDisplay>(x, opt => opt.AfterMap(PostMapConvert)));

        #endregion

        #region Commands

        private async void Certify()
        {
            IsLoading = true;

            try
            {
                // A false result, such as a declined confirmation, leaves the page open.
                var certifyResult = await _certificationService.ConfirmCertify(_selectedDutyDay);
                if (certifyResult)
                {
                    await Navigator.PopAsync(this);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and the page stays open. The finally block clears the
                // spinner on both paths.
                Log.Error(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        protected override void NavigateBack(object args)
        {
            Navigator.PopAsync();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // EntriesWithExemptions has no backing value, so without this forwarding the view
            // would not redraw it when Entries changes.
            if (propertyName == nameof(Entries))
            {
                OnPropertyChanged(nameof(EntriesWithExemptions));
            }
        }

        #endregion
    }
}
