using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using DALSAFEN.Shared.XamarinForms.Models;
using Plugin.BLE;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.HoursOfService
{
    /// <summary>
    /// Automatic duty status from the vehicle: the gateway (Plugin.BLE stand-in's simulated vehicle) reports speed; HoursOfService.BLE's
    /// scanner connects it and its monitor dispatches the readings; HoursOfService.Business's duty-status monitor switches the status.
    /// </summary>
    [Collection(StubServerCollection.Name)] // one device database for the hours-of-service tests: they run one after another
    public sealed class DutyStatusMonitoringTests : IDisposable
    {
        private readonly PhoneContainer _services = HosServices.Create(
            new[] { typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly, typeof(Mobile.Modules.HoursOfService.Business.PackageDependencies).Assembly,
                typeof(Mobile.Modules.HoursOfService.Data.Api.PackageDependencies).Assembly,
                typeof(Mobile.Modules.HoursOfService.BLE.PackageDependencies).Assembly },
            Shared.Mobile.Framework.PackageDependencies.RegisterDependencies,
            Mobile.InTheField.Business.PackageDependencies.RegisterDependencies,
            Mobile.InTheField.Data.Api.PackageDependencies.RegisterDependencies,
            Mobile.InTheField.Data.Sqlite.PackageDependencies.RegisterDependencies,
            Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies.RegisterDependencies,
            Mobile.Modules.HoursOfService.Data.Api.PackageDependencies.RegisterDependencies,
            Mobile.Modules.HoursOfService.Business.PackageDependencies.RegisterDependencies,
            Mobile.Modules.HoursOfService.BLE.PackageDependencies.RegisterDependencies,
            HosPhone.Register);

        private readonly SimulatedVehicle _gateway = new SimulatedVehicle("GENX_123456789012");

        public void Dispose()
        {
            ((Adapter)CrossBluetoothLE.Current.Adapter).Withdraw(_gateway);
            _services.Dispose();
        }

        [Fact]
        public async Task SpeedAboveTheLimit_SwitchesToDriving_AndStoppingSwitchesBackToOnDuty()
        {
            var scanner = await ConnectToTheTruckAsync();
            var monitor = _services.GetInstance<IDutyStatusMonitoringService>();
            monitor.GetType().GetProperty("AutoStopDelay").SetValue(monitor, TimeSpan.FromMilliseconds(200));
            var statuses = new BlockingCollection<HosOperatorDutyStatus>();
            monitor.StatusChanged += (sender, e) => statuses.Add(e.Status);
            await _services.GetInstance<IVehicleContextService>().SetCurrentVehicleAsync((IMotorCarrierVehicle)scanner.ConnectedVehicle);
            monitor.StartMonitoring(_services.GetInstance<IDriverLogService>());

            _gateway.SetIgnition(true);
            _gateway.SetSpeed(50);
            Assert.True(statuses.TryTake(out var first, TimeSpan.FromSeconds(5)));
            _gateway.SetSpeed(0);
            Assert.True(statuses.TryTake(out var second, TimeSpan.FromSeconds(5)));

            Assert.Equal(HosOperatorDutyStatus.Driving, first);
            Assert.Equal(HosOperatorDutyStatus.OnDuty, second);
            Assert.Equal(HosOperatorDutyStatus.OnDuty, monitor.CurrentOperatorStatus);
        }

        [Fact]
        public async Task DisposedMonitor_NoLongerRecordsTheGatewaysReadings()
        {
            var scanner = await ConnectToTheTruckAsync();
            var vehicleMonitor = ((IConnectedMotorCarrierVehicle)scanner.ConnectedVehicle).Monitor;
            Assert.True(await vehicleMonitor.InitAsync());
            var ecmLog = new CountingEcmLog();
            vehicleMonitor.GetType().GetProperty("ECM_LogService").SetValue(vehicleMonitor, ecmLog);
            _gateway.SetSpeed(50);
            Assert.Equal(1, ecmLog.Readings);

            vehicleMonitor.Dispose();
            _gateway.SetSpeed(60);

            Assert.Equal(1, ecmLog.Readings);
        }

        /// <summary>Offers the gateway, scans for Truck 12 and connects to it, as the vehicle scan page does.</summary>
        private async Task<IVehicleScanner> ConnectToTheTruckAsync()
        {
            ((Adapter)CrossBluetoothLE.Current.Adapter).Offer(_gateway);
            var scanner = _services.GetInstance<IVehicleScanner>();
            IMotorCarrierVehicle discovered = null;
            scanner.VehicleDiscovered += vehicle => discovered = vehicle;
            ((IAssetScanService)scanner).SetAssetList(new IAsset[] { new Truck { Id = 7001, Name = "Truck 12", SerialNumber = "123456789012" } });
            await scanner.ScanForAssets();
            Assert.True(await scanner.ConnectToVehicle(discovered));
            return scanner;
        }

        private sealed class CountingEcmLog : IECM_LogService
        {
            public int Readings { get; private set; }
            public void RecordData(IMotorCarrierVehicle vehicle, IEngineControlModuleReading data) => Readings++;
            public void RecordData(IMotorCarrierVehicle vehicle, IIgnitionStateChangeMessage data) { }
        }

        private sealed class Truck : IAsset
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Guid CoreAssetId { get; set; }
            public string SerialNumber { get; set; }
        }

    }
}
