using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves log entries on the device.
    /// </summary>
    public class SaveDriverLogEntriesCommand : ICommand
    {
        public IEnumerable<IDriverLogEntry> DriverLogEntries { get; set; }
    }
}
