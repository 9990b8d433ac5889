/*
 * Holds the signed-in driver, the co-driver and the motor carrier, and tells listeners when any of
 * them changes. Session changes from the security context drive the primary driver: a session with
 * HOS access wraps the user as the driver, and anything else clears all three. Setting a driver or
 * co-driver also loads its current licence through DriversLicenseService, and a
 * TaskCompletionSource held during that load lets the validity checks wait for it. Operator names
 * come from a list filled from local storage, backed by an online user lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using IDriver = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IDriver;
using IDriverContextService = DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IDriverContextService;
using IDriversLicense = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IDriversLicense;
using IDriversLicenseService = DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IDriversLicenseService;
using IMotorCarrier = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IMotorCarrier;
using MotorCarrierChangedEventArgs = DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.MotorCarrierChangedEventArgs;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DriverContextService : IDriverContextService
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly ICommandQueryRunner _runner;
        private readonly IUserService _userService;
        /// <summary>
        /// Null until first filled. GetUserByIdAsync reloads it from the local store whenever it is
        /// null or empty.
        /// </summary>
        private List<IUser> _cachedUsers;
        /// <summary>
        /// Non-null only while SetCurrentDriverAsync is loading the driver's licence, so that
        /// IsCurrentDriversLicensePresentAndValidAsync can await it rather than answer from stale
        /// data. The co-driver field below works the same way with ConfirmCoDriverLicense.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool> _driversLicenseRefreshTask;
        private System.Threading.Tasks.TaskCompletionSource<bool> _coDriversLicenseRefreshTask;

        public IDriver CurrentDriver { get; private set; }
        public IDriver CurrentCoDriver { get; private set; }
        public IMotorCarrier CurrentMotorCarrier { get; private set; }
        /// <summary>
        /// When this is null, the driver and co-driver setters skip the licence lookup and keep
        /// whatever licence the driver object already holds.
        /// </summary>
        public IDriversLicenseService DriversLicenseService { get; set; }
        public bool IsMissingDriversLicense => (CurrentDriver?.DriversLicense == null);
        public bool IsMissingCoDriversLicense => (CurrentCoDriver?.DriversLicense == null);
        /// <summary>
        /// Uses today's local date, so a licence expiring today already counts as expired. With no
        /// driver or licence, the lifted comparison against null is false, so the licence reads as
        /// missing but not expired.
        /// </summary>
        public bool IsDriversLicenseExpired => CurrentDriver?.DriversLicense?.ExpirationDate <= DateTime.Now.Date;
        public bool IsCoDriversLicenseExpired => CurrentCoDriver?.DriversLicense?.ExpirationDate <= DateTime.Now.Date;
        public bool IsSwitchingDriverAndCoDriver
        {
            // The flag is stored on the security context accessor, so everything using that
            // accessor shares one value.
            get => _securityContextAccessor.IsSwitchingUsers;
            set => _securityContextAccessor.IsSwitchingUsers = value;
        }

        public event EventHandler<IDriver> CurrentDriverChanged;
        public event EventHandler<IDriver> CurrentCoDriverChanged;
        /// <summary>
        /// Raised only for changes made with shouldRecordToLog set and a different id, before
        /// CurrentCoDriver is replaced. UserManuallyChangedCoDriver follows after the licence
        /// check.
        /// </summary>
        public event EventHandler<IDriver> UserManuallyChangingCoDriver;
        public event EventHandler<IDriver> UserManuallyChangedCoDriver;
        public event EventHandler<MotorCarrierChangedEventArgs> CurrentMotorCarrierChanged;

        public DriverContextService(ISecurityContextAccessor securityContextAccessor, ICommandQueryRunner runner, IUserService userService)
        {
            _securityContextAccessor = securityContextAccessor;
            _runner = runner;
            _userService = userService;
            _securityContextAccessor.ActiveSessionChanged += ActiveSessionChanged;
        }

        private async void ActiveSessionChanged(object sender, EventArgs e)
        {
            // On sign-in only the primary driver is set. This handler clears the co-driver and
            // motor carrier only when the session ends or lacks HOS access.
            if (_securityContextAccessor.IsActiveSession() && Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
            {
                var currentDriver = new DomainDriver()
                {
                    User = _securityContextAccessor.User
                };
                await SetCurrentDriverAsync(currentDriver);
            }
            else
            {
                await SetCurrentDriverAsync(null);
                // The cast picks the IDriver overload, since a bare null would also match the
                // IUser overload. The default shouldRecordToLog of false keeps this clearing out
                // of the manual-change events.
                await SetCurrentCoDriverAsync((IDriver)null);
                await SetCurrentMotorCarrierAsync(null);
            }
        }

        public async System.Threading.Tasks.Task SetCurrentDriverAsync(IDriver driver)
        {
            // Compared by id before the assignment. A new object with the same id still replaces
            // the stored one and reloads its licence but raises no event, and going from null to
            // null counts as no change.
            var shouldRaiseEvent = CurrentDriver?.Id != driver?.Id;

            CurrentDriver = driver;

            Log.Info(string.Format("Current driver is now {0} ({1})", driver?.Name, driver?.Id ?? 0));

            if (CurrentDriver != null && DriversLicenseService != null)
            {
                // Created before the await, so a validity check that starts during the load waits
                // for it. Only the first licence marked IsCurrent is applied.
                _driversLicenseRefreshTask = new System.Threading.Tasks.TaskCompletionSource<bool>();
                var usDriversLicenses = await DriversLicenseService.GetDriversLicenses();
                var usDriversLicense = usDriversLicenses?.FirstOrDefault(license => license.IsCurrent);
                if (usDriversLicense != null)
                {
                    SetCurrentDriverLicense(usDriversLicense);
                }

                _driversLicenseRefreshTask?.SetResult(true);
                _driversLicenseRefreshTask = null;
            }

            // Raised after the licence load, so handlers see the licence already attached.
            if (shouldRaiseEvent)
                CurrentDriverChanged?.Invoke(this, driver);
        }

        public async System.Threading.Tasks.Task SetCurrentCoDriverAsync(IDriver driver, bool shouldRecordToLog = false) 
        {
            var shouldRaiseEvent = CurrentCoDriver?.Id != driver?.Id;

            // Fired before the assignment, so handlers still see the outgoing co-driver as
            // CurrentCoDriver. The non-short-circuit & gives the same result as && here.
            if (shouldRaiseEvent & shouldRecordToLog) UserManuallyChangingCoDriver?.Invoke(this, driver);

            CurrentCoDriver = driver;

            // Runs even when the id is unchanged, refreshing the licence on the stored object.
            await ConfirmCoDriverLicense();

            if (shouldRaiseEvent)
            {
                CurrentCoDriverChanged?.Invoke(this, driver);
                if(shouldRecordToLog) UserManuallyChangedCoDriver?.Invoke(this, driver);
            }
        }

        public async Task SetCurrentCoDriverAsync(IUser user, bool shouldRecordToLog = false)
        {
            if (user != null)
            {
                var driver = new DomainDriver()
                {
                    User = user
                };
                await SetCurrentCoDriverAsync((IDriver)driver, shouldRecordToLog);
            }
            else
            {
                await SetCurrentCoDriverAsync((IDriver)null, shouldRecordToLog);
            }
        }

        public async Task SetCurrentCoDriverAsync(int operatorId, bool shouldRecordToLog = false)
        {
            // An id of 0 means no co-driver. An id the user service does not know still gets a
            // placeholder user; for example, 42 becomes a user named "Id: 42".
            if (operatorId != 0)
            {
                var user = await _userService.GetUserAsync(operatorId);
                if (user == null)
                {
                    user = new StubUser()
                    {
                        Id = operatorId,
                        Name = $"Id: {operatorId}"
                    };
                }
                await SetCurrentCoDriverAsync(user, shouldRecordToLog);
            }
            else
            {
                await SetCurrentCoDriverAsync((IDriver)null, shouldRecordToLog);
            }
        }

        public void SetCurrentDriverLicense(IDriversLicense license)
        {
            // Changes the driver object in place and raises no event. With no current driver, the
            // licence is dropped.
            if (CurrentDriver != null)
            {
                CurrentDriver.DriversLicense = license;
            }
        }

        public void SetCurrentCoDriverLicense(IDriversLicense license)
        {
            if (CurrentCoDriver != null)
            {
                CurrentCoDriver.DriversLicense = license;
            }
        }

        public System.Threading.Tasks.Task SetCurrentMotorCarrierAsync(IMotorCarrier motorCarrier)
        {
            // The previous carrier is captured before the assignment so handlers get both values.
            // An equal id leaves the stored object untouched and raises nothing.
            var shouldRaiseEvent = motorCarrier?.Id != CurrentMotorCarrier?.Id;

            if (shouldRaiseEvent)
            {
                var args = new MotorCarrierChangedEventArgs
                {
                    PreviousMotorCarrier = CurrentMotorCarrier,
                    NewMotorCarrier = motorCarrier
                };
                CurrentMotorCarrier = motorCarrier;
                CurrentMotorCarrierChanged?.Invoke(this, args);
            }

            return Task.CompletedTask;
        }

        public async Task CacheKnownOperatorAsync(int operatorId, string operatorName)
        {
            // An operator already cached by id is neither saved again nor renamed. A new one is
            // saved through a local command and then added to the list.
            var existingCache = _cachedUsers?.FirstOrDefault(driver => driver.Id == operatorId);
            if (existingCache == null)
            {
                await _runner.HandleLocalCommand(new SaveKnownOperatorCommand()
                {
                    OperatorId = operatorId,
                    OperatorName = operatorName,
                });

                if (_cachedUsers == null) _cachedUsers = new List<IUser>();
                _cachedUsers.Add(new LoginUser()
                {
                    Id = operatorId,
                    Name = operatorName,                    
                });
            }
        }

        public async Task<IUser> GetUserByIdAsync(int operatorId)
        {
            // Lookup order is the cached list first, loading all known operators from local
            // storage when it is empty, then an online query. A null response yields null.
            if (_cachedUsers == null || !_cachedUsers.Any())
            {
                var users = await _runner.HandleLocalQuery<GetAllKnownOperatorsQuery, IEnumerable<IUser>>(new GetAllKnownOperatorsQuery());
                _cachedUsers = users?.ToList();
            }
            var knownUser = _cachedUsers?.FirstOrDefault(driver => driver.Id == operatorId);
            if (knownUser != null)
                return knownUser;

            var response = await _runner.HandleOnlineQuery<GetUserDetailsQuery, IUser>(new GetUserDetailsQuery()
            {
                OperatorId = operatorId,
            });
            var result = response?.Result;
            
            return result;
        }

        public async Task<bool> IsCurrentDriversLicensePresentAndValidAsync()
        {
            // Waits for any licence load in progress before reading the licence.
            if (_driversLicenseRefreshTask != null)
                await _driversLicenseRefreshTask.Task;

            return (!IsMissingDriversLicense && !IsDriversLicenseExpired);
        }
        public async Task<bool> IsCurrentCoDriversLicensePresentAndValidAsync()
        {
            if (_coDriversLicenseRefreshTask != null)
                await _coDriversLicenseRefreshTask.Task;

            return (!IsMissingCoDriversLicense && !IsCoDriversLicenseExpired);
        }

        private async Task ConfirmCoDriverLicense()
        {
            if (CurrentCoDriver != null && DriversLicenseService != null)
            {

                // Follows the same pattern as the primary driver: waiters block until the
                // co-driver's current licence, if any, has been applied.
                _coDriversLicenseRefreshTask = new System.Threading.Tasks.TaskCompletionSource<bool>();
                
                var usDriversLicenses = await DriversLicenseService.GetCoDriversLicenses();
                var usDriversLicense = usDriversLicenses?.FirstOrDefault(license => license.IsCurrent);
                if (usDriversLicense != null)
                {
                    SetCurrentCoDriverLicense(usDriversLicense);
                }

                _coDriversLicenseRefreshTask?.SetResult(true);
                _coDriversLicenseRefreshTask = null;
            }
        }

        /// <summary>
        /// Placeholder IUser for an operator id the user service cannot resolve; only Id and Name
        /// are set.
        /// </summary>
        private class StubUser : IUser
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string ImageUrl { get; set; }
            public string Token { get; set; }
            public IEnumerable<string> MobileGroupScopes { get; set; }
            public IEnumerable<string> UserScopes { get; set; }
        }
    }
}
