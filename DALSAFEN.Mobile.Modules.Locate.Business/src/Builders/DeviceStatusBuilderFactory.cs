using DALSAFEN.Mobile.Modules.Locate.Common.Builders;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Builders
{
    internal class DeviceStatusBuilderFactory : IDeviceStatusBuilderFactory
    {
        private IBatteryInfo _batteryDataSource;
        private ISecurityContextAccessor _securityContextAccessor;

        public DeviceStatusBuilderFactory(IBatteryInfo batteryDataSource, ISecurityContextAccessor securityContextAccessor)
        {
            _batteryDataSource = batteryDataSource;
            _securityContextAccessor = securityContextAccessor;
        }

        public IDeviceStatusBuilder GetBuilder()
        {
            var result = new DeviceStatusBuilder();

            result
                .WithBattery(_batteryDataSource);

            //only fill user if one is logged in
            if (_securityContextAccessor.IsActiveSession())
            {
                result.WithUser(_securityContextAccessor.User);
            }

            return result;
        }
    }
}
