/*
 * Requests or checks the permissions needed for Bluetooth Low Energy, each returning a success
 * flag.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IBluetoothLowEnergyPermissionManager
    {
        Task<bool> RequestRequiredPermissionsAsync();
        Task<bool> CheckRequiredPermissionsAsync();
    }
}
