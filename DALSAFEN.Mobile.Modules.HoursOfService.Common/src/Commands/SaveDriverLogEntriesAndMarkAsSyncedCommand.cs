using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves log entries downloaded from the server, marked as synced.
    /// </summary>
    public class SaveDriverLogEntriesAndMarkAsSyncedCommand : ICommand
    {
        public IEnumerable<IDriverLogEntry> DriverLogEntries { get; set; }

        public SaveDriverLogEntriesAndMarkAsSyncedCommand(IEnumerable<IDriverLogEntry> driverLogEntries)
        {
            DriverLogEntries = driverLogEntries;
        }
    }
}
