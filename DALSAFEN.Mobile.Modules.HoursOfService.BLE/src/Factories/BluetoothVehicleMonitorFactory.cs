/*
 * Builds the Bluetooth vehicle monitor for a vehicle and passes it the ECM log service and message
 * dispatcher given to the constructor. Any other kind of vehicle is logged as an error and gets
 * null.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Factories;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Factories
{
    internal class BluetoothVehicleMonitorFactory : IVehicleMonitorFactory
    {
        private IECM_LogService _ecmLog;
        private IMessageDispatcher _messageDispatcher;

        public BluetoothVehicleMonitorFactory(IECM_LogService log, IMessageDispatcher messageDispatcher)
        {
            _ecmLog = log;
            _messageDispatcher = messageDispatcher;
        }

        public IVehicleMonitor CreateVehicleMonitor(IMotorCarrierVehicle vehicle)
        {
            // Only a ConnectedMotorCarrierVehicleWithBt passes this test. A null vehicle fails it
            // too and is logged with an empty Id, so callers must expect null back.
            if (vehicle is ConnectedMotorCarrierVehicleWithBt bt)
            {
                return new BtVehicleMonitor(bt, _ecmLog, _messageDispatcher);
            }
            else
            {
                Log.Error("BluetoothVehicleMonitorFactory.CreateVehicleMonitor() was passed a vehicle that wasn't a BtVehicleMonitor. " +
                    $"Vehicle External ID was {vehicle?.Id}");
                return null;
            }
        }
    }
}
