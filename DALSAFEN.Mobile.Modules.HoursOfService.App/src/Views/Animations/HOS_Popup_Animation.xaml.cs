/*
 * Provides a popup scale animation built on the Rg.Plugins.Popup ScaleAnimation, with its settings
 * taken from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Animations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOS_Popup_Animation : ScaleAnimation
    {
        public HOS_Popup_Animation()
        {
            // Loads the companion XAML so its declared property values apply to this instance.
            InitializeComponent();
        }
    }
}
