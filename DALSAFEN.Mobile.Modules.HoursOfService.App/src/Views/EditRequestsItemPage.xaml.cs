using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditRequestsItemPage : ContentPage
    {
        public EditRequestsItemPage()
        {
            InitializeComponent();
        }
    }
}
