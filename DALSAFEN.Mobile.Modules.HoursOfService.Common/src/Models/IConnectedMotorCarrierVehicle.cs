using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IConnectedMotorCarrierVehicle : IMotorCarrierVehicle
    {
        event EventHandler Disconnected;
        /// <summary>
        /// Raised with the new connection state as a bool. Disconnected is a separate event, so
        /// each subscriber must choose which of the two it relies on.
        /// </summary>
        event EventHandler<bool> ConnectionStatusChanged;

        /// <summary>
        /// The monitor that supplies readings, ignition and location events for this vehicle.
        /// </summary>
        IVehicleMonitor Monitor { get; }
        bool IsConnected { get; }

        /// <summary>
        /// Called manually by the app when we want to disconnect an active vehicle.
        /// This is useful to prevent accidental connections between devices in a vehicle for instance
        /// </summary>
        /// <returns>Boolean indicating whether or not the vehicle monitor deems the disconnected successful and safe</returns>
        Task<bool> ManualDisconnect(int timeout = 2000);

        /// <summary>
        /// Will attempt to reconnect to the vehicle without doing any of the steps needed to locate/identify it
        /// </summary>
        Task TryReconnect();
    }
}
