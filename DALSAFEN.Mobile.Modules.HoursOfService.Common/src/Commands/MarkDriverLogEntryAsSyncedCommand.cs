using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a log entry as uploaded, or not.
    /// </summary>
    public class MarkDriverLogEntryAsSyncedCommand : ICommand
    {
        public ILocalDriverLogEntry DriverLogEntry { get; set; }
        public bool IsSynced { get; set; }
    }
}
