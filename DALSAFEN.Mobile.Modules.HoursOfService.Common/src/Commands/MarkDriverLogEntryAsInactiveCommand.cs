using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a log entry as changed (no longer active).
    /// </summary>
    public class MarkDriverLogEntryAsInactiveCommand : ICommand
    {
        public Guid EntryId { get; set; }
        public int CurrentMotorCarrierId { get; set; }
    }
}
