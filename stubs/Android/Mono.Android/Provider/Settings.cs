// Stand-in for Android.Provider.Settings (Mono.Android): the phone's settings, kept by the content resolver; a change
// made with Put* calls the content observers registered for that setting.
namespace Android.Provider
{
    public class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public class SettingNotFoundException : global::System.Exception
        {
            public SettingNotFoundException(string name) : base(name) { }
        }

        public class Secure
        {
            public const string AndroidId = "android_id";

            private static string UriFor(string name) => "content://settings/secure/" + name;

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                var value = resolver.Get(UriFor(name));
                if (value == null && name == AndroidId)
                {
                    // A phone's id: 16 hex digits made on its first start and kept in its data folder ($HOME), so each
                    // phone has its own, the same on every start.
                    value = Android.Content.Context.PhoneValue("android-id",
                        () => global::System.Convert.ToHexString(global::System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                }
                return value;
            }

            public static bool PutString(Android.Content.ContentResolver resolver, string name, string value)
            {
                resolver.Put(UriFor(name), value);
                return true;
            }
        }

        public class System
        {
            public const string AccelerometerRotation = "accelerometer_rotation";

            public static Android.Net.Uri GetUriFor(string name) => Android.Net.Uri.Parse("content://settings/system/" + name);

            public static int GetInt(Android.Content.ContentResolver resolver, string name)
            {
                var value = resolver.Get(GetUriFor(name).ToString());
                if (value == null)
                {
                    if (name == AccelerometerRotation)
                        return 0;
                    throw new SettingNotFoundException(name);
                }
                return int.Parse(value);
            }

            public static bool PutInt(Android.Content.ContentResolver resolver, string name, int value)
            {
                resolver.Put(GetUriFor(name).ToString(), value.ToString());
                return true;
            }
        }
    }
}
