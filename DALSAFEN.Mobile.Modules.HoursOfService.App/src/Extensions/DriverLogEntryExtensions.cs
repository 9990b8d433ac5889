/*
 * Decides whether a driver log entry may be edited from its event type, duty status, record origin
 * and, for local or display entries, their own edit flag.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions
{
    public static class DriverLogEntryExtensions
    {
        public static bool CanEdit(this IDriverLogEntry entry, bool isComplianceEnforced)
        {
            // Without enforcement only the event type counts.
            if (!isComplianceEnforced)
                return entry.EventType == HosEventType.OperatorDutyStatusChange;

            // Holds the inverse of the entry's flag, so local and display entries pass only when
            // their flag is true; other entry types pass.
            bool canEdit = false;
            // LocalDriverLogEntries need to check their boolean value
            if (entry is ILocalDriverLogEntry localEntry)
                canEdit = !localEntry.CanEdit;
            // DriverLogEntryDisplays need to check their boolean value
            else if (entry is DriverLogEntryDisplay displayEntry)
                canEdit = !displayEntry.CanEdit;

            // A Driving entry passes only if it was not automatically recorded; any other status
            // passes whatever its origin.
            return !canEdit
                && entry.EventType == HosEventType.OperatorDutyStatusChange
                && (entry.EventCode != (int)HosOperatorDutyStatus.Driving
                    || (entry.EventCode == (int)HosOperatorDutyStatus.Driving
                        && entry.RecordOrigin != HosRecordOrigin.AutomaticallyRecorded));
        }
    }
}
