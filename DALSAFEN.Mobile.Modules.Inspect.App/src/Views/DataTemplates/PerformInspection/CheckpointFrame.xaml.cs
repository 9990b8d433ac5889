/*
 * Code-behind for a Frame whose XAML-declared layout is compiled at build time and loaded when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckpointFrame : Frame
    {
        public CheckpointFrame()
        {
            InitializeComponent();
        }
    }
}
