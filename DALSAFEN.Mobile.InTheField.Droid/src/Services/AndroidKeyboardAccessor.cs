using Android.Content;
using Android.Views.InputMethods;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidKeyboardAccessor : IKeyboardAccessor
    {
        public void DismissKeyboard()
        {
            var activity = Platform.CurrentActivity;
            var focus = activity?.CurrentFocus;
            if (focus != null && activity.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                inputMethodManager.HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
                focus.ClearFocus();
            }
        }
    }
}
