// Part of the Xamarin.Forms.Forms stand-in (Xamarin.Forms.Platform.Android): the Android start-up calls, Init with the
// activity or context and its bundle, and SetFlags, which the headless platform has no use for.
using global::Android.Content;
using global::Android.OS;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Init();
        }

        public static void SetFlags(params string[] flags)
        {
        }
    }
}
