using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    /// <summary>
    /// Device facts from Xamarin.Essentials; each platform supplies only its own device id, which
    /// is read once and kept for GetLastKnownDeviceId.
    /// </summary>
    public abstract class DeviceInfoAccessor : IDeviceInfoAccessor
    {
        private string _deviceId;

        public event Action EnergySaverStatusChanged;

        protected DeviceInfoAccessor()
        {
            Battery.EnergySaverStatusChanged += (sender, e) => EnergySaverStatusChanged?.Invoke();
        }

        public string Manufacturer => DeviceInfo.Manufacturer;
        public string Model => DeviceInfo.Model;
        public string Name => DeviceInfo.Name;
        public string Platform => DeviceInfo.Platform.ToString();
        public string OsVersion => DeviceInfo.VersionString;
        public string VersionString => DeviceInfo.VersionString;

        public bool? IsEnergySaverOn
        {
            get
            {
                switch (Battery.EnergySaverStatus)
                {
                    case EnergySaverStatus.On: return true;
                    case EnergySaverStatus.Off: return false;
                    default: return null;
                }
            }
        }

        public abstract string GetPlatformDeviceId();

        public Task<string> GetDeviceId()
        {
            if (_deviceId == null)
            {
                _deviceId = GetPlatformDeviceId();
            }
            return Task.FromResult(_deviceId);
        }

        public string GetLastKnownDeviceId()
        {
            return _deviceId;
        }
    }
}
