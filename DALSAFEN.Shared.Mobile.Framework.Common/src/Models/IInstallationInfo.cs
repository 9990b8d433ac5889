/*
 * Installation details reported for an app install. They include the product and the tracking
 * identifiers, the device manufacturer, model, platform and OS version, the app version, an
 * optional installation date, the push messaging token and the target environment. The device id
 * is fetched asynchronously instead of being held as a property.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface IInstallationInfo
    {
        string ProductName { get; }

        string AppCenterId { get; }

        string AnalyticId { get; }

        string DeviceManufacturer { get; }

        string DeviceModel { get; }

        string DevicePlatform { get; }

        string DeviceOsVersion { get; }

        string ApplicationVersion { get; }

        DateTimeOffset? InstallationDate { get; }

        string PushMessagingToken { get; }

        DalsafenEnvironment TargetEnvironment { get; }

        Task<string> GetDeviceIdAsync();
    }
}
