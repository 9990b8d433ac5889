// Stand-in for Android.Views.View and Android.Views.InputMethods (Mono.Android): the soft keyboard. This phone has
// no on-screen keyboard (text is typed by the device host), so hiding it changes nothing.
using System;
using Android.OS;

namespace Android.Views
{
    public class View
    {
        public IBinder WindowToken => null;

        public void ClearFocus() { }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager
    {
        internal static InputMethodManager Instance { get; } = new InputMethodManager();

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
