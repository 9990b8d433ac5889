/*
 * Backs a XAML-defined ContentView, compiled at build time, whose layout loads when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassFailCheckpointTemplate: ContentView
	{
        public PassFailCheckpointTemplate()
        {
            // Builds the view tree from the compiled XAML before the view is used.
            InitializeComponent();
        }
    }
}
