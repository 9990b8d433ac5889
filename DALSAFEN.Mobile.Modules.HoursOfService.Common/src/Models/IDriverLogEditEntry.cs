/*
 * A driver log entry that is also a status event, tagged with how it changes the log and with its
 * event type and code.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IDriverLogEditEntry : IDriverLogEntry, IStatusEvent
    {

        DriverLogEditEntryChangeType ChangeType { get; set; }

        HosEventType EventType { get; set; }

        int EventCode { get; set; }
    }
}
