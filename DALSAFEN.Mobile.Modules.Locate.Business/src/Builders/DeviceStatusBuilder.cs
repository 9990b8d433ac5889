using System;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Builders;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Builders
{
    internal class DeviceStatusBuilder : IDeviceStatusBuilder
    {
        private DomainDeviceStatus _status = new DomainDeviceStatus();

        public DeviceStatusBuilder() : base()
        {
            _status.Timestamp = DateTimeOffset.Now;
        }

        public IDeviceStatus ToDeviceStatus() => _status;

        public IDeviceStatusBuilder WithBattery(IBatteryInfo batteryInfo)
        {
            _status.BatteryPercent = (int)(batteryInfo.ChargePercent * 100);

            return this;
        }

        public IDeviceStatusBuilder WithLocation(ILocation locationData)
        {
            if (locationData != null)
            {
                _status.Accuracy = locationData.Accuracy;
                _status.Altitude = locationData.Altitude;
                _status.Heading = locationData.Heading;
                _status.Latitude = locationData.Latitude;
                _status.Longitude = locationData.Longitude;
                _status.Speed = locationData.Speed;
                _status.Timestamp = locationData.Timestamp;
                _status.VerticalAccuracy = locationData.VerticalAccuracy;

                _status.Moving = locationData.Moving;
            }

            return this;
        }

        public IDeviceStatusBuilder WithUser(IUser user)
        {
            _status.UserId = user?.Id ?? 0;

            return this;
        }
    }
}
