/*
 * Puts Xamarin.Essentials permission checks and requests behind an interface. Each call is generic
 * over a BasePermission subtype with a parameterless constructor and yields a PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface IPermissionManager
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new();

        Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new();
    }
}
