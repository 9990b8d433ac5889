/*
 * Code-behind for a ContentView whose XAML-declared content, compiled at build time, is built by
 * InitializeComponent on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChildCheckpointsTemplate : ContentView
    {
        public ChildCheckpointsTemplate()
        {
            InitializeComponent();
        }
    }
}
