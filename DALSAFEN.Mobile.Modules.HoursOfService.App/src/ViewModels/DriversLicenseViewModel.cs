/*
 * Collects and saves a driver's or co-driver's license: state, number, license type and
 * expiration. OnAppearing reloads the state and license-type lists and reselects earlier choices
 * by Id. SaveAsync checks all four fields and sends them to the license service for the driver or
 * co-driver, depending on ForCoDriver. It then either runs OverrideOnComplete or advances the
 * login checklist. A failed check only sets DisplayErrors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    class DriversLicenseViewModel : BaseViewModel, IViewModelFor<DriversLicensePage>, IRedirectOnComplete
    {
        private IStateListService _stateListService;
        private IDriversLicenseService _driversLicenseService;
        private ILoginCheckListService _loginCheckListService;

        /// <summary>
        /// When set, this replaces advancing the login checklist after a successful save.
        /// </summary>
        public Action<IRedirectOnComplete> OverrideOnComplete { get; set; }
        /// <summary>
        /// When true, SetCoDriversLicenseAsync is used instead of SetDriversLicenseAsync.
        /// </summary>
        public bool ForCoDriver { get; set; }

        public IEnumerable<IHasDisplayNameAndId> StateList
        {
            get { return GetValue<IEnumerable<IHasDisplayNameAndId>>(); }
            set { SetValue(value); }
        }

        public IHasDisplayNameAndId SelectedState
        {
            get { return GetValue<IHasDisplayNameAndId>(); }
            set { SetValue(value); }
        }

        public string DriversLicenseNumber
        {
            get { return GetValue<string>(); }
            set
            {
                // Also raises a change for NumberIsTooShort so that error state updates as the
                // number is typed.
                SetValue(value,
                    additionalPropertyInvalidations: nameof(NumberIsTooShort));
            }
        }

        public DateTime ExpirationDate
        {
            get { return GetValue<DateTime>(); }
            set {
                // Also raises a change for DriverLicenseExpired so that error state follows the
                // picked date.
                SetValue(value,
                    additionalPropertyInvalidations: nameof(DriverLicenseExpired));
            }
        }

        public bool DisplayErrors
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public IEnumerable<IHasDisplayNameAndId> DriversLicenseTypes
        {
            get { return GetValue<IEnumerable<IHasDisplayNameAndId>>(); }
            set { SetValue(value); }
        }

        public IHasDisplayNameAndId SelectedDriversLicenseType
        {
            get { return GetValue<IHasDisplayNameAndId>(); }
            set { SetValue(value); }
        }

        public DateTime CurrentDate
        {
            // Read from the clock on each get and never raised as changed, so bindings keep the
            // value from their last read.
            get { return DateTime.Now; }
        }

        public bool DriverLicenseExpired
        {
            get
            {
                // A license expiring today already counts as expired. An unset default date is
                // also far in the past and counts as expired until a date is picked.
                return ExpirationDate <= DateTime.Today;
            }
        }

        public bool NumberIsTooShort
        {
            get
            {
                // Example: "1234" is too short and "12345" passes; null and empty also fail.
                return DriversLicenseNumber == null || DriversLicenseNumber?.Length < 5;
            }
        }

        public ICommand SubmitCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public DriversLicenseViewModel(
            IStateListService stateListService,
            IDriversLicenseService driversLicenseService,
            ILoginCheckListService loginCheckListService)
        {
            _stateListService = stateListService;
            _driversLicenseService = driversLicenseService;
            _loginCheckListService = loginCheckListService;

            SubmitCommand = new LoggingCommand(async () => { await SaveAsync(); }, "User tapped submit driver's license", this);
            CancelCommand = new LoggingCommand(async () => { await CancelAsync(); }, "User tapped cancel", this);
        }

        public override async void OnAppearing()
        {
            IsLoading = true;
            // The choices are captured first and matched back by Id against the freshly loaded
            // lists. If no loaded item has the cached Id, the selection becomes null.
            var cachedState = SelectedState;
            var cachedLicenseType = SelectedDriversLicenseType;
            StateList = await _stateListService.GetStateListAsync();
            DriversLicenseTypes = await _driversLicenseService.GetAvailableDriverLicenseTypes();
            SelectedState = StateList?.FirstOrDefault(state => state.Id == cachedState?.Id);
            SelectedDriversLicenseType = DriversLicenseTypes?.FirstOrDefault(dl => dl.Id == cachedLicenseType?.Id);
            IsLoading = false;
        }

        async private Task SaveAsync()
        {
            // A save goes ahead only with a state and type chosen, a number of at least five
            // characters and an expiration after today; otherwise nothing is sent.
            if (SelectedState != null &&
                !NumberIsTooShort &&
                SelectedDriversLicenseType != null &&
                !DriverLicenseExpired)
            {
                IsLoading = true;
                if (!ForCoDriver)
                {
                    await _driversLicenseService?.SetDriversLicenseAsync(DriversLicenseNumber, SelectedState, SelectedDriversLicenseType, ExpirationDate);
                }
                else
                {
                    await _driversLicenseService?.SetCoDriversLicenseAsync(DriversLicenseNumber, SelectedState, SelectedDriversLicenseType, ExpirationDate);
                }
                IsLoading = false;
                if (OverrideOnComplete != null)
                {
                    OverrideOnComplete.Invoke(this);
                }
                else
                {
                    // With no override, the login checklist moves on from this page.
                    await _loginCheckListService.AdvanceToNextItem(this);
                }
            }
            else
            {
                // Nothing here resets DisplayErrors, so once shown, the error states keep
                // following the fields as they change.
                DisplayErrors = true;
            }
        }

        async private Task CancelAsync()
        {
            // Leaves the page without saving, without advancing the checklist and without calling
            // OverrideOnComplete.
            await Navigator.PopAsync(this);
        }
    }
}
