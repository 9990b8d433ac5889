/*
 * Backs a Xamarin.Forms page whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Locate.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocateStatusView : ContentPage
    {
        public LocateStatusView()
        {
            // Builds the controls declared in the XAML, so use none of them before this call.
            InitializeComponent();
        }
    }
}
