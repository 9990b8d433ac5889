/*
 * Code-behind for a Xamarin.Forms content view whose layout comes entirely from its XAML, compiled
 * at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnknownTypeCheckpointTemplate : ContentView
    {
        public UnknownTypeCheckpointTemplate()
        {
            // Builds the elements declared in the XAML; without this call the view would stay
            // empty.
            InitializeComponent();
        }
    }
}
