/*
 * Implements platform actions on Android: opening the Play Store page for this package, the app's
 * details settings screen and the location source settings, killing the process, dispatching work
 * to the main thread, and reporting the runtime platform and OS version. The settings screens are
 * started from the application context, which needs the NewTask flag because there is no calling
 * activity.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Configuration = Android.Provider.Settings;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidPlatformServices : IPlatformServices
    {
        public async Task GoToStoreAsync()
        {
            var appPackageName = Android.App.Application.Context.PackageName;
            var uriAddress = "https://play.google.com/store/apps/details?id=" + appPackageName;
            await Xamarin.Essentials.Browser.OpenAsync(uriAddress);
        }
        
        public void OpenAppPermissions()
        {
            // Go to app permissions, or app settings if there are no app permissions
            var appPermissionIntent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + AppInfo.PackageName));
            appPermissionIntent.AddCategory(Intent.CategoryDefault);
            // NoHistory and ExcludeFromRecents keep the settings screen out of the back stack and
            // the recents list once the user leaves it.
            appPermissionIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NoHistory | ActivityFlags.ExcludeFromRecents);
            Android.App.Application.Context.StartActivity(appPermissionIntent);
        }

        public async Task OpenLocationServiceSettingsAsync()
        {
            var writeSettingsIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            writeSettingsIntent.SetFlags(ActivityFlags.MultipleTask | ActivityFlags.NewTask | ActivityFlags.ClearTop);
            Android.App.Application.Context.StartActivity(writeSettingsIntent);
        }

        public void CloseApp()
        {
            // Killing the process by its own PID ends the app at once, without the normal
            // lifecycle callbacks.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }
        
        public string RuntimePlatform => Device.RuntimePlatform;

        public Version OS_Version => DeviceInfo.Version;
    }
}
