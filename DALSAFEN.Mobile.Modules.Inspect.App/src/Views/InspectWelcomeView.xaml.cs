/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InspectWelcomeView : ContentPage
	{
		public InspectWelcomeView()
		{
			// Without this call the controls declared in XAML are never created.
			InitializeComponent();
		}
	}
}
