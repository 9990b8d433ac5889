/*
 * Code-behind for a Xamarin.Forms page compiled from XAML, whose constructor only builds the UI
 * defined in markup.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondaryLoginPage : ContentPage
    {
        public SecondaryLoginPage()
        {
            // Builds the XAML-defined UI; controls named in the markup stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
