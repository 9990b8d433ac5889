using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Updates drive time assignments changed on the device.
    /// </summary>
    public class UpdateDriveTimeAssignmentCommand : ICommand
    {
        public IEnumerable<IDriveTimeAssignment> Assignments { get; set; }

        public UpdateDriveTimeAssignmentCommand(IEnumerable<IDriveTimeAssignment> assignments)
        {
            Assignments = assignments;
        }
    }
}
