// Stand-in for Xamarin.Essentials.Permissions: the simulated phone grants every permission.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static partial class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual bool ShouldShowRationale() => false;
            public virtual void EnsureDeclared() { }
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions this permission stands for; a runtime one must be granted on the device.</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                foreach (var (androidPermission, isRuntime) in RequiredPermissions)
                    if (isRuntime && Android.App.Application.Context.CheckSelfPermission(androidPermission) != Android.Content.PM.Permission.Granted)
                        return Task.FromResult(PermissionStatus.Denied);
                return base.CheckStatusAsync();
            }

            public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class Camera : BasePlatformPermission { }
        public class LocationWhenInUse : BasePlatformPermission { }
        public class LocationAlways : BasePlatformPermission { }
        public class StorageRead : BasePlatformPermission { }
        public class StorageWrite : BasePlatformPermission { }
    }
}
