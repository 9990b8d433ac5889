/*
 * Device details: manufacturer, model, name, platform, OS version and version string. It also
 * reports energy saver status, which is null when unknown, and raises an event when that status
 * changes. The device id can be fetched asynchronously or read back as the last known value.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IDeviceInfoAccessor
    {
        event Action EnergySaverStatusChanged;

        string Manufacturer { get; }
        string Model { get; }
        string Name { get; }
        string Platform { get; }
        string OsVersion { get; }
        string VersionString { get; }
        bool? IsEnergySaverOn { get; }

        Task<string> GetDeviceId();

        string GetLastKnownDeviceId();
    }
}
