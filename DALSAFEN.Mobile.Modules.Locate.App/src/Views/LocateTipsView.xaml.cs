/*
 * Code-behind for a content page that builds its view from its compiled XAML markup.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Locate.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocateTipsView : ContentPage
    {
        public LocateTipsView()
        {
            // Builds the XAML element tree; named element fields stay null until this runs.
            InitializeComponent();
        }
    }
}
