/*
 * Code-behind for a Xamarin.Forms page whose layout comes from build-time-compiled XAML; it adds
 * no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UncertifiedLogsDetailsPage : ContentPage {

        public UncertifiedLogsDetailsPage() {
            // Builds the XAML-declared controls; they are unavailable until this runs.
            InitializeComponent();
        }
    }
}
