using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Claims unassigned drive time records for the driver.
    /// </summary>
    public class ClaimUnassignedDriveTimeCommand : ICommand
    {
        public IEnumerable<IUnassignedOperationRecord> RecordsToClaim { get; set; }
    }
}
