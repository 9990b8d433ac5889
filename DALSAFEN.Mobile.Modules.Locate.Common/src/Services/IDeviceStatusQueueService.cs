/*
 * Upload queue of device statuses on the shared data sync contract; queued statuses can be read
 * back as a list, and new ones added whole or from raw readings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IDeviceStatusQueueService : IDataSyncService<IDeviceStatus>
    {
        Task<IEnumerable<IDeviceStatus>> GetQueuedStatusList();
        Task EnqueueStatusForUpload(IDeviceStatus status);
        /// <summary>
        /// Overload taking raw readings in degrees, mph and feet, with nullable optional fields, so
        /// a status can be queued without building one first.
        /// </summary>
        Task EnqueueStatusForUpload(
            double latitude,
            double longitude,
            System.DateTimeOffset timestamp,
            double? headingInDegrees,
            double? speedInMph,
            double? horizontalAccuracyInFeet,
            double? altitudeInFeet,
            double? verticalAccuracyInFeet,
            MovingState? isMoving);
    }
}
