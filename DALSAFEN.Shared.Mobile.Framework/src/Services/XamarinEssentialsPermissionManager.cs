/*
 * Exposes the static Xamarin.Essentials permission API through the instance methods of
 * IPermissionManager, forwarding each call unchanged.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;
using XPermissions = Xamarin.Essentials.Permissions;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    internal class XamarinEssentialsPermissionManager : IPermissionManager
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : XPermissions.BasePermission, new()
        {
            return XPermissions.CheckStatusAsync<TPermission>();
        }

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : XPermissions.BasePermission, new()
        {
            // Unlike CheckStatusAsync, RequestAsync may show the system permission prompt to the
            // user.
            return XPermissions.RequestAsync<TPermission>();
        }
    }
}
