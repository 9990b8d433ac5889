/*
 * Fluent builder contract: each With method returns the builder so calls chain, and ToDeviceStatus
 * combines battery, location and user into one device status.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Builders
{
    public interface IDeviceStatusBuilder
    {
        IDeviceStatusBuilder WithBattery(IBatteryInfo batteryInfo);
        IDeviceStatusBuilder WithLocation(ILocation locationData);
        IDeviceStatusBuilder WithUser(IUser user);
        IDeviceStatus ToDeviceStatus();
    }
}
