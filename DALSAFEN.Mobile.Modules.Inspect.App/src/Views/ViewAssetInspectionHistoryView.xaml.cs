using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAssetInspectionHistoryView : ContentPage
    {
        public ViewAssetInspectionHistoryView()
        {
            InitializeComponent();
        }
    }
}
