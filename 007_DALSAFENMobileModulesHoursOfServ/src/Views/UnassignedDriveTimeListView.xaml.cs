using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnassignedDriveTimeListView : ContentPage
    {
        public UnassignedDriveTimeListView()
        {
            // Builds the page from its XAML; named elements exist only afterward.
            InitializeComponent();
        }
    }
}
