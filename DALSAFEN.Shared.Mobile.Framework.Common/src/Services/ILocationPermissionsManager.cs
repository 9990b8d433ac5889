/*
 * Requests location permission when needed and checks the current permission status.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface ILocationPermissionsManager
    {
        Task RequestLocationPermissionAsNeeded();
        Task<bool> CheckLocationPermissionStatusAsync();
    }
}
