/*
 * Code-behind for a popup page whose layout is loaded from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Animations;

using DALSAFEN.Mobile.Modules.Inspect.Common;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResendInspectionPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ResendInspectionPopupView()
        {
            // Builds the controls declared in the XAML, so named elements are unset until this
            // returns.
            InitializeComponent();
        }
    }
}
