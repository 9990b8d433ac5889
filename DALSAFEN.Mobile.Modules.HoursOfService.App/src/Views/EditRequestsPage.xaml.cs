/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditRequestsPage : ContentPage
    {
        public EditRequestsPage()
        {
            // Builds the XAML-declared controls; they are unusable before this runs.
            InitializeComponent();
        }
    }
}
