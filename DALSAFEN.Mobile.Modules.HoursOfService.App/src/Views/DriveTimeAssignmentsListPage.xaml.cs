using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DriveTimeAssignmentsListPage : ContentPage
	{
		public DriveTimeAssignmentsListPage()
		{
			// No BindingContext is set here; every XAML binding stays empty until one is assigned.
			InitializeComponent();
		}
	}
}
