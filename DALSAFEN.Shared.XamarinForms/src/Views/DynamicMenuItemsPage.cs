using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Views
{
    /// <summary>
    /// Base of the module pages shown from the app menu.
    /// </summary>
    public class DynamicMenuItemsPage : ContentPage
    {
    }
}
