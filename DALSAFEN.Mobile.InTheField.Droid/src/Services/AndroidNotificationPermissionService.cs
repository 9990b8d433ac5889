using System.Threading.Tasks;
using Android.OS;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    /// <summary>
    /// Showing notifications needs a runtime permission from Android 13 on; before that it is always granted.
    /// </summary>
    class AndroidNotificationPermissionService : INotificationPermissionService
    {
        public Task<PermissionStatus> CheckStatusAsync()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                return Permissions.CheckStatusAsync<PostNotificationsPermission>();

            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<PermissionStatus> RequestAsync()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                return Permissions.RequestAsync<PostNotificationsPermission>();

            return Task.FromResult(PermissionStatus.Granted);
        }

        public class PostNotificationsPermission : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.POST_NOTIFICATIONS", true) };
        }
    }
}
