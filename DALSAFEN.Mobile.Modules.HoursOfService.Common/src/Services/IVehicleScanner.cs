/*
 * Declares vehicle discovery: a VehicleDiscovered event, the connected vehicle, a scan that takes
 * an optional nullable cancellation token, a connect call that returns a bool, and a permission
 * request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IVehicleScanner
    {
        event Action<IMotorCarrierVehicle> VehicleDiscovered;

        IMotorCarrierVehicle ConnectedVehicle { get; }

        Task ScanForAssets(CancellationToken? cancellationToken = null);

        Task<bool> ConnectToVehicle(IMotorCarrierVehicle vehicle);

        Task<bool> TryEnableScanningPermissionsAsync();
    }
}
