/*
 * Code-behind for a Xamarin.Forms page whose markup is compiled from XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLoggingExemptionPage : ContentPage
    {
        public SelectLoggingExemptionPage()
        {
            // Builds the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
