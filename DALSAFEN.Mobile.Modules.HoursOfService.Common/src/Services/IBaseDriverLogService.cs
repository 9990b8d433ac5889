using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// A subset of the vehicle-level DriverLog entry logging that gets shared between the DriverLogService
    /// of Mini-Core which handles driver log entries for the vehicle currently connected
    /// and the DriverLog-Mobile module which handles driver log entries relative to a specific driver
    /// and a time period.
    /// </summary>
    public interface IBaseDriverLogService
    {
        /// <summary>
        /// Raised after an entry is added to the log.
        /// </summary>
        event EventHandler<IDriverLogEntry> EntryAdded;

        /// <summary>
        /// Settable flag that lets a caller suppress the next logout handling once.
        /// </summary>
        bool SkipNextLogout { get; set; }

        #region DriverLog Entries and Calculations

        /// <summary>
        /// Returns the events between start and stop. The callers choose the bounds.
        /// </summary>
        Task<IEnumerable<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsAsync(
            DateTimeOffset start, DateTimeOffset stop);

        /// <summary>
        /// These three calls return events since the last rest, shift reset and cycle reset
        /// respectively. The window each one covers depends on the reset point the service finds.
        /// </summary>
        Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceLastRestAsync();
        Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceShiftResetAsync();
        Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceCycleResetAsync();

        /// <summary>
        /// Overridden by the managers in order to set certain information about the returned ILocalDriverLogEntry items
        /// </summary>
        Task<IEnumerable<ILocalDriverLogEntry>> GetDriverLogEntries(
            DateTimeOffset start, DateTimeOffset stop, bool includeInactiveEntries = false, bool includeCertificationEvents = false, int? overrideOperatorId = null);

        /// <summary>
        /// Certification entries are kept apart from the regular entries for a date, and the two
        /// are requested separately.
        /// </summary>
        Task<IEnumerable<IDriverLogEntry>> GetCertificationEntriesForDate(DateTimeOffset date);
        Task<IEnumerable<IDriverLogEntry>> GetDriverLogEntriesForDate(DateTimeOffset date);

        Task<IEnumerable<IDriverLogEntry>> GetDriverLogEntriesSinceCycleResetAsync();

        Task<IDriverLogCycle> GetCurrentDriverLogCycleAsync();
        Task<IEnumerable<IDriverLogCycle>> GetDriverLogCyclesAsync();

        /// <summary>
        /// The status in force just before the timestamp. It is used to seed calculations that
        /// start partway through a status.
        /// </summary>
        Task<HosOperatorDutyStatus> GetPrecedingDutyStatusAsync(DateTimeOffset leadingUpToTimestamp);

        #endregion


        /// <summary>
        /// Computes the current status from the log on each call. No cached value is read.
        /// </summary>
        Task<IOperatorCurrentStatus> CalculateDriverStatus();
        Task<DateTimeOffset> GetLastShiftResetTimeAsync();

        /// <summary>
        /// Returns one DailyShiftTimeRecord per day across the week.
        /// </summary>
        Task<IEnumerable<DailyShiftTimeRecord>> CalculateWeekOfOnDutyTimesAsync();

        #region Recorders
        Task RecordIgnitionStateChange(IMotorCarrierVehicle vehicle, bool ignitionIsOn, DateTimeOffset timestamp);

        /// <summary>
        /// Records a change in the session status (for example login or logout) to the driver log.
        /// </summary>
        /// <param name="eventCode">The session status to record</param>
        /// <param name="motorCarrierId">Optional motor carrier the session change applies to</param>
        /// <param name="userId">Optional user the session change applies to</param>
        Task RecordSessionChange(
            HosSessionStatus eventCode,
            int? motorCarrierId = null,
            int? userId = null);

        /// <summary>
        /// Records a status change without a location or annotation, tagged with its origin.
        /// </summary>
        Task RecordDutyStatusChange(HosOperatorDutyStatus dutyStatus, HosRecordOrigin recordOrigin);

        /// <summary>
        /// exemptionStatus is nullable, so an exemption can be recorded with no status attached.
        /// </summary>
        Task RecordExemptionChange(HosDutyExemption exemption, string annotation, HosOperatorDutyStatus? exemptionStatus);

        Task RecordLastExemptionCleared();

        /// <summary>
        /// originalEntryUniqueId links a replacement entry to the one it edits. Pass null for a new
        /// entry. assetId is null when no asset is attached.
        /// </summary>
        Task<IDriverLogEntry> RecordManualDutyStatusChange(
              HosOperatorDutyStatus dutyStatus,
              string location,
              string annotation,
              DateTimeOffset timestamp,
              int? assetId,
              Guid? originalEntryUniqueId);

        /// <summary>
        /// Adds a new entry to the device's own copy of the driver log as a way to
        /// record exactly who pressed the certify button and at what time.
        /// 
        /// Subsequent syncs with the server will make sure the server stays up to date
        /// </summary>
        Task RecordCertification(DateTimeOffset certifiedDriverLogStart, int? dutyDayId);

        #endregion

        #region Editors
        /// <summary>
        /// Edits an existing entry in place. MarkEntryAsInactive keeps the entry but takes it out
        /// of the active set.
        /// </summary>
        Task UpdateLogEntry(IDriverLogEntry updatedEntry);
        Task MarkEntryAsInactive(IDriverLogEntry entry);
        #endregion

        /// <summary>
        /// Clears the co-driver only when the shift has changed. Otherwise it leaves the co-driver
        /// as it is.
        /// </summary>
        Task ClearCoDriverIfShiftHasChanged();
    }
}
