/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time, with a
 * constructor that only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters;
using DALSAFEN.Shared.XamarinForms.ValueConverters;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetInspectionHistoryView : ContentPage
    {
        public AssetInspectionHistoryView()
        {
            // Builds the controls declared in the paired XAML; without this call the page would
            // have no content.
            InitializeComponent();
        }
    }
}
