/*
 * Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.InTheField.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppConfigSettingsView : ContentPage
	{
		public AppConfigSettingsView()
		{
			// Builds the XAML-declared controls, which are unusable before this runs.
			InitializeComponent ();
		}
	}
}
