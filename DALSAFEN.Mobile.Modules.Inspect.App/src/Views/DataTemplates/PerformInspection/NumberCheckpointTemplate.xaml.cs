/*
 * Code-behind for a XAML-defined content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberCheckpointTemplate : ContentView
    {
        public NumberCheckpointTemplate()
        {
            // Loads the paired XAML markup; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
