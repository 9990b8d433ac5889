using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDriverLogEditRequestService : IPurgeHistoryService
    {
        /// <summary>
        /// localOnly true skips the remote fetch and returns device copies only.
        /// </summary>
        Task<IEnumerable<IDriverLogEditRequestGroup>> GetAllEditRequestsAsync(bool localOnly);

        /// <summary>
        /// Update a request group to reflect having been received
        /// </summary>
        Task MarkAsReceived(IDriverLogEditRequestGroup group);

        /// <summary>
        /// Update a request group to reflect having been acknowledeged
        /// </summary>
        Task MarkAsAcknowledged(IDriverLogEditRequestGroup group);

        /// <summary>
        /// Update a request group to reflect having been approved + perform
        /// any other tasks needed to approve a request group
        /// </summary>
        Task<OfficeRequestUploadResult> ApproveRequestGroupAsync(IDriverLogEditRequestGroup group);

        /// <summary>
        /// Update a request group to reflect having been rejected +
        /// perform any other tasks needed to reject a request group
        /// </summary>
        Task<bool> RejectRequestGroupAsync(IDriverLogEditRequestGroup group);

        /// <summary>
        /// Sends local changes and fetches new requests in a single call.
        /// </summary>
        Task UploadAndDownloadAsync();
    }
}
