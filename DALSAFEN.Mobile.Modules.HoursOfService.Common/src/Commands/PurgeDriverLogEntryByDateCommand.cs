using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes log entries older than a time.
    /// </summary>
    public class PurgeDriverLogEntryByDateCommand : ICommand
    {
        public DateTimeOffset PurgeEntriesOlderThan { get; set; }

        public PurgeDriverLogEntryByDateCommand(DateTimeOffset purgeEntriesOlderThan)
        {
            PurgeEntriesOlderThan = purgeEntriesOlderThan;
        }
    }
}
