using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Models
{
    /// <summary>
    /// The last non-moving status the server accepted, kept in the app properties so it outlives
    /// the app; the health check is skipped while it is recent.
    /// </summary>
    internal static class LastUploadedDeviceStatus
    {
        private static readonly string Key = typeof(LastUploadedDeviceStatus).FullName;
        private static readonly ApplicationPropertiesManager<DomainDeviceStatus> _manager = new ApplicationPropertiesManager<DomainDeviceStatus>();

        /// <summary>
        /// Null when no status has been uploaded yet.
        /// </summary>
        public static IDeviceStatus GetValue() => _manager.Load(Key);

        public static Task SetValue(IDeviceStatus status)
        {
            // A null status is ignored, like any null value given to the properties manager.
            return _manager.SaveAsync(Key, status == null ? null : new DomainDeviceStatus
            {
                Accuracy = status.Accuracy,
                Altitude = status.Altitude,
                BatteryPercent = status.BatteryPercent,
                Heading = status.Heading,
                Latitude = status.Latitude,
                Longitude = status.Longitude,
                Moving = status.Moving,
                Speed = status.Speed,
                Timestamp = status.Timestamp,
                Uploaded = true,
                UserId = status.UserId,
                VerticalAccuracy = status.VerticalAccuracy
            });
        }
    }
}
