using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDriverContextService
    {
        #region Driver States

        /// <summary>
        /// These events fire on driver and co-driver changes. Handlers must accept a null IDriver
        /// when the co-driver is cleared.
        /// </summary>
        event EventHandler<IDriver> CurrentDriverChanged;
        event EventHandler<IDriver> CurrentCoDriverChanged;

        /// <summary>
        /// About to automatically get kicked to login page, user
        /// may have last minute changes to CoDriver, so this gives
        /// them a chance to cancel the login page that might now be
        /// unnecessary if the CoDriver gets set to null or changed to a new one
        /// before the auto-kickout to login occurs
        /// </summary>
        event EventHandler<IDriver> UserManuallyChangingCoDriver;

        /// <summary>
        /// This asynchronous event allows the UI to know that the user
        /// went through the UI flow to user-authenticate someone as a co-driver
        /// </summary>
        event EventHandler<IDriver> UserManuallyChangedCoDriver;

        IDriver CurrentDriver { get; }
        IDriver CurrentCoDriver { get; }
        #endregion

        event EventHandler<MotorCarrierChangedEventArgs> CurrentMotorCarrierChanged;

        IMotorCarrier CurrentMotorCarrier { get; }

        IDriversLicenseService DriversLicenseService { get; set; }
        /// <summary>
        /// True while the driver and co-driver trade places, so handlers can ignore the
        /// intermediate changes.
        /// </summary>
        bool IsSwitchingDriverAndCoDriver { get; set; }

        Task SetCurrentMotorCarrierAsync(IMotorCarrier motorCarrier);

        Task SetCurrentDriverAsync(IDriver driver);

        /// <summary>
        /// The three overloads take a driver, a user or an operator id. Only shouldRecordToLog true
        /// writes the change to the log.
        /// </summary>
        Task SetCurrentCoDriverAsync(IDriver driver, bool shouldRecordToLog = false);
        Task SetCurrentCoDriverAsync(IUser user, bool shouldRecordToLog = false);
        Task SetCurrentCoDriverAsync(int operatorId, bool shouldRecordToLog = false);

        void SetCurrentDriverLicense(IDriversLicense license);
        void SetCurrentCoDriverLicense(IDriversLicense license);

        Task<IUser> GetUserByIdAsync(int operatorId);
        /// <summary>
        /// Caches an operator's name, so GetUserByIdAsync can resolve it later.
        /// </summary>
        Task CacheKnownOperatorAsync(int operatorId, string operatorName);

        /// <summary>
        /// True only when a license is present and valid.
        /// </summary>
        Task<bool> IsCurrentDriversLicensePresentAndValidAsync();
        Task<bool> IsCurrentCoDriversLicensePresentAndValidAsync();
    }
}
