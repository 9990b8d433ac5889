using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes drive time assignments older than a time.
    /// </summary>
    public class PurgeDriveTimeAssignmentsByDateCommand : ICommand
    {
        public DateTimeOffset PurgeAssignmentsOlderThan { get; set; }

        public PurgeDriveTimeAssignmentsByDateCommand(DateTimeOffset purgeAssignmentsOlderThan)
        {
            PurgeAssignmentsOlderThan = purgeAssignmentsOlderThan;
        }
    }
}
