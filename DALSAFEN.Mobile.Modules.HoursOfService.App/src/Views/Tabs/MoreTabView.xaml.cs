/*
 * Code-behind for a compiled-XAML tab content view whose constructor only builds its
 * markup-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreTabView : DALSAFEN.Shared.Mobile.Framework.Models.TabContentView
    {
        public MoreTabView()
        {
            // Builds the controls declared in the XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
