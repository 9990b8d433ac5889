using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a log entry as a rejected change.
    /// </summary>
    public class MarkDriverLogEntryAsChangeRejectedCommand : ICommand
    {
        public Guid EntryId { get; set; }
    }
}
