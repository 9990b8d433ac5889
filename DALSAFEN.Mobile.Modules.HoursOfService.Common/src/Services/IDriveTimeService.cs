using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// Service to interact with time/distance assignments sent from the office
    /// </summary>
    public interface IDriveTimeService
    {
        /// <summary>
        /// Raised when assignments change on the device rather than through sync.
        /// </summary>
        event Action AssignmentsEditedLocally;

        Task<IEnumerable<IDriveTimeAssignment>> GetDriveTimeAssignmentsAsync();

        /// <summary>
        /// Received and acknowledged are separate steps, each taking a batch of assignments.
        /// </summary>
        Task MarkAsReceivedAsync(IEnumerable<IDriveTimeAssignment> assignments);

        Task MarkAsAcknowledgedAsync(IEnumerable<IDriveTimeAssignment> assignments);

        /// <summary>
        /// The upload result is richer than the bool that RejectAsync returns.
        /// </summary>
        Task<OfficeRequestUploadResult> ApproveAsync(IDriveTimeAssignment assignment);

        /// <summary>
        /// Rejects the given assignment
        /// </summary>
        Task<bool> RejectAsync(IDriveTimeAssignment assignment);
    }
}
