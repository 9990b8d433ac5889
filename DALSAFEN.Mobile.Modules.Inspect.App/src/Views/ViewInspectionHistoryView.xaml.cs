/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML and compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewInspectionHistoryView : ContentPage
    {
        public ViewInspectionHistoryView()
        {
            // Creates the controls declared in the XAML; they are not available until this call
            // returns.
            InitializeComponent();
        }
    }
}
