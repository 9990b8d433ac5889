/*
 * Code-behind for a Xamarin.Forms page that only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDiscoveryView : ContentPage
    {
        public AssetDiscoveryView()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
