using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves drive time assignments of an operator.
    /// </summary>
    public class SaveDriveTimeAssignmentsCommand : ICommand
    {
        public IEnumerable<IDriveTimeAssignment> Assignments { get; set; }
        public int OperatorId { get; set; }
    }
}
