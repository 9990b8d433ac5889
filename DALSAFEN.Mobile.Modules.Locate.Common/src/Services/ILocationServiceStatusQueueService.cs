/*
 * Upload queue for location service status records, built on the shared data sync contract.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface ILocationServiceStatusQueueService : IDataSyncService<ILocationServiceStatus>
    {
        /// <summary>
        /// Takes only the availability and permission flags; the record's time, location and
        /// battery are left to the implementation.
        /// </summary>
        Task EnqueueLocationServiceStatusForUpload(
            bool locationServiceIsAvailable,
            bool hasFullLocationPermissions);
    }
}
