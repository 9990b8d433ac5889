/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriveTimeAssignmentDetailsPage : ContentPage
    {
        public DriveTimeAssignmentDetailsPage()
        {
            // Builds the XAML-declared controls; they stay unset until this call runs.
            InitializeComponent();
        }
    }
}
