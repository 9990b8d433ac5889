/*
 * Code-behind for a Xamarin.Forms page whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DriversLicensePage : ContentPage
    {
        public DriversLicensePage ()
        {
            // Builds the XAML-declared controls, so this must run before any named element is
            // used.
            InitializeComponent ();
        }
    }
}
