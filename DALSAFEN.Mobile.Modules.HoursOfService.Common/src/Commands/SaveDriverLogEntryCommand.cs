using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Uploads one log entry with its check value.
    /// </summary>
    public class SaveDriverLogEntryCommand : ICommand
    {
        public ILocalDriverLogEntry DriverLogEntry { get; set; }
        public byte Checksum { get; set; }
    }
}
