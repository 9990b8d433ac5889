/*
 * Xamarin.Forms page code-behind; its layout comes from the paired XAML.
 */
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    public partial class FailedCheckpointsView : ContentPage
    {
        public FailedCheckpointsView()
        {
            // Builds that XAML's controls, so named elements exist only afterwards.
            InitializeComponent();
        }
    }
}
