/*
 * Blocking counterpart of the device status queue's enqueue methods: the same two overloads,
 * returning void instead of Task.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface ISynchronousDeviceStatusService
    {
        void EnqueueStatusForUpload(
            double latitude,
            double longitude,
            System.DateTimeOffset timestamp,
            double? headingInDegrees,
            double? speedInMph,
            double? horizontalAccuracyInFeet,
            double? altitudeInFeet,
            double? verticalAccuracyInFeet,
            MovingState? isMoving);
        /// <summary>
        /// Takes an already built status, such as one that IDeviceStatusBuilder produces.
        /// </summary>
        void EnqueueStatusForUpload(IDeviceStatus status);
    }

}
