using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Factories
{
    /// <summary>
    /// Makes the monitor that streams a vehicle's gateway data; null when the vehicle has no
    /// gateway this factory can reach.
    /// </summary>
    public interface IVehicleMonitorFactory
    {
        IVehicleMonitor CreateVehicleMonitor(IMotorCarrierVehicle vehicle);
    }
}
