using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks a trip as uploaded, or not.
    /// </summary>
    public class MarkVehicleHistoryEntryAsSyncedCommand : ICommand
    {
        public Guid MobileId { get; set; }
        public bool IsSynced { get; set; }

        public MarkVehicleHistoryEntryAsSyncedCommand(Guid mobileId, bool isSynced)
        {
            MobileId = mobileId;
            IsSynced = isSynced;
        }
    }
}
