using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a claimed exception as uploaded.
    /// </summary>
    public class MarkClaimedShiftDutyExceptionAsSyncedCommand : ICommand
    {
        public ILocalClaimedShiftDutyException ClaimedException { get; set; }

        public MarkClaimedShiftDutyExceptionAsSyncedCommand(ILocalClaimedShiftDutyException claimedException)
        {
            ClaimedException = claimedException;
        }
    }
}
