/*
 * Popup page whose content is declared wholly in its XAML, which is compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimedExemptionsExplainer : PopupPage
    {
        public ClaimedExemptionsExplainer()
        {
            // Builds the content declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
