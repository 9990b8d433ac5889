using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditOperatorLogEntryView : Controls.BottomDrawerPopup
	{
		public AddEditOperatorLogEntryView()
		{
			// Builds the drawer's controls from the compiled XAML before anything touches them.
			InitializeComponent();
		}
	}
}
