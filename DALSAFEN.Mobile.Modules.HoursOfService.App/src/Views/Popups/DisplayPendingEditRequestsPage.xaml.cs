/*
 * Code-behind for a popup page whose content comes from its compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayPendingEditRequestsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DisplayPendingEditRequestsPage()
        {
            // Builds the XAML-declared controls; skipping it leaves the popup empty.
            InitializeComponent();
        }
    }
}
