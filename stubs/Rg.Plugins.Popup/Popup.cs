// Stand-in for Rg.Plugins.Popup.Popup (Rg.Plugins.Popup package): the platform start-up call. Off-device there is no
// platform popup layer to set up; popups live in PopupNavigation's stack. The context is the platform's
// (Android Context), taken as object so the stand-in needs no platform.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(object context)
        {
        }
    }
}
