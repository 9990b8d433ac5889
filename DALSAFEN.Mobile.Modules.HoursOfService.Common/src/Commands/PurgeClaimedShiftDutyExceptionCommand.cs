using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes claimed exceptions older than a time.
    /// </summary>
    public class PurgeClaimedShiftDutyExceptionCommand : ICommand
    {
        public DateTimeOffset PurgeHistoryOlderThan { get; set; }

        public PurgeClaimedShiftDutyExceptionCommand(DateTimeOffset purgeHistoryOlderThan)
        {
            PurgeHistoryOlderThan = purgeHistoryOlderThan;
        }
    }
}
