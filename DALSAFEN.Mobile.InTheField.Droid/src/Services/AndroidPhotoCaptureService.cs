/*
 * Adapts the shared photo capture service to Android. On Android 13 (API Tiramisu) and later,
 * storage permission checks and requests are skipped by reporting Granted at once. Every capture's
 * options have metadata saving turned off. All other behaviour, including the constructor's
 * dependencies, goes to the base class.
 */
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;
using IFile = DALSAFEN.Shared.Mobile.Framework.Common.Services.IFileSystem;
using DALSAFEN.Mobile.InTheField.App.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Log = DALSAFEN.Shared.Mobile.Framework.Services.Log;
using Android.OS;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    public class AndroidPhotoCaptureService : PhotoCaptureService
    {
        public AndroidPhotoCaptureService(IConfigurationService configurationService, IMedia media, IPermissionManager permissionManager, IPopUpService popUpService, IPlatformServices platformServices, IFileSystem fileSystem)
            : base(configurationService, media, permissionManager, popUpService, platformServices, fileSystem)
        {
        }

        protected override Task<PermissionStatus> CheckStoragePermission()
        {
            // On older versions the base class's check decides; the Granted shortcut returns a
            // completed task without consulting the permission manager.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // Android 13+ doesn't need read/write permissions
                return Task.FromResult(PermissionStatus.Granted);
            }

            return base.CheckStoragePermission();
        }

        protected override Task<PermissionStatus> RequestStoragePermission()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // Android 13+ doesn't need read/write permissions
                return Task.FromResult(PermissionStatus.Granted);
            }

            return base.RequestStoragePermission();
        }

        protected override StoreCameraMediaOptions GetPhotoCaptureOptions(string filename)
        {
            var options = base.GetPhotoCaptureOptions(filename);

            // The base options built for the file name are kept, and only SaveMetaData is forced
            // to false.
            options.SaveMetaData = false;

            return options;
        }
    }
}
