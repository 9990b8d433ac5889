using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes duty days older than a time.
    /// </summary>
    public class PurgeDutyDaysCommand : ICommand
    {
        public DateTimeOffset PurgeHistoryOlderThan { get; set; }

        public PurgeDutyDaysCommand(DateTimeOffset purgeHistoryOlderThan)
        {
            PurgeHistoryOlderThan = purgeHistoryOlderThan;
        }
    }
}
