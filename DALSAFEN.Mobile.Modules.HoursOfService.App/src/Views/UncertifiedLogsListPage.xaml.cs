/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UncertifiedLogsListPage : ContentPage
    {
        public UncertifiedLogsListPage ()
        {
            // Builds the XAML-defined controls, which must happen before any code touches them.
            InitializeComponent ();
        }
    }
}
