/*
 * Supplies the Android device identifier by reading the Settings.Secure ANDROID_ID value through
 * the application context's content resolver.
 */
using DALSAFEN.Shared.Mobile.Framework.Services;
using Android.App;
using Android.OS;
using Android.Provider;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidDeviceInfoAccessor : DeviceInfoAccessor
    {
        public override string GetPlatformDeviceId()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }

}
