/*
 * Code-behind for a XAML-compiled ContentView whose constructor only builds the visual tree
 * defined in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCheckpointTemplate : ContentView
    {
        public PhotoCheckpointTemplate()
        {
            // Builds the compiled XAML, so named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
