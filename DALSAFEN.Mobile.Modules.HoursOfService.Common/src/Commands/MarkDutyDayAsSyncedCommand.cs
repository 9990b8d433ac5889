using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a duty day as uploaded.
    /// </summary>
    public class MarkDutyDayAsSyncedCommand : ICommand
    {
        public int LocalId { get; set; }
    }
}
