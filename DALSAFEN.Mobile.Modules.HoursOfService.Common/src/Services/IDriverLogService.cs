using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDriverLogService : IBaseDriverLogService
    {
        /// <summary>
        /// Raised when a new shift begins.
        /// </summary>
        event EventHandler NewShiftStarted;
        /// <summary>
        /// The spacing of intermediate driving events that GenerateIntermediateEventsIfNeeded works
        /// from.
        /// </summary>
        TimeSpan IntermediateDrivingEventInterval { get; set; }
        IPendingLoggingExemptionService PendingLoggingExemptionService { get; set; }
        /// <summary>
        /// Must be called before the service is used.
        /// </summary>
        void Init();

        Task<HosLoggingExemption> GetCurrentLoggingExemptionAsync();

        /// <summary>
        /// Based on the mobileiIds of the entries, determine if the group contains
        /// the driver's most recent status
        /// </summary>
        Task<bool> ContainsMostRecentStatus(IEnumerable<IDriverLogEntry> entries);

        /// <summary>
        /// Called on relevant events (after relevant changes occur like
        /// vehicle speed updates) so that the manager can decided based on its
        /// knowledge of the most recent entries whether or not it's time for any
        /// intermediate entries and whether to record those.
        /// </summary>
        Task GenerateIntermediateEventsIfNeeded();

        /// <summary>
        /// automatic true marks exemption changes made by the app and not by the driver.
        /// </summary>
        Task RecordLoggingExemptionChangeAsync(HosLoggingExemption exemption, string annotation, bool automatic = false);

        /// <summary>
        /// Accept an Edit Request and add modifications accordingly.
        /// </summary>
        Task<bool> AcceptEditRequest(IDriverLogEditRequestGroup editRequestGroup, Func<bool, Task<bool>> afterValidated);

        /// <summary>
        /// Rejection returns no result, unlike acceptance.
        /// </summary>
        Task RejectEditRequest(IDriverLogEditRequestGroup editRequestGroup);

        /// <summary>
        /// Record an unassigned operation time record that the driver is claiming they did work and need it assigned appropriately
        /// </summary>
        /// <param name="unassignedOperationRecords"></param>
        Task<bool> RecordUnassignedOperationTime(
            IEnumerable<IUnassignedOperationRecord> unassignedOperationRecords,
            Func<bool, Task<bool>> afterValidated);

        /// <summary>
        /// Accept a Time Assignment and add modifications accordingly.
        /// </summary>
        Task<bool> AcceptTimeAssignment(IDriveTimeAssignment assignment, Func<bool, Task<bool>> afterValidated);
    }
}
