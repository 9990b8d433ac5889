using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Safety.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafetyScoreView : ContentPage
    {
        public SafetyScoreView()
        {
            InitializeComponent();
        }
    }
}
