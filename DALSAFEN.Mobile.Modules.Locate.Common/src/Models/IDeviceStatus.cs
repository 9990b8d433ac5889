/*
 * Device status extends a location with a nullable battery percent, an owning user and an upload
 * flag.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface IDeviceStatus : ILocation
    {
        int? BatteryPercent { get; }
        int UserId { get; }
        bool Uploaded { get; }
    }
}
