/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectMotorCarrierPage:ContentPage
	{
		public SelectMotorCarrierPage()
		{
			// Builds the page from its XAML, so controls named in markup stay null until this
			// call.
			InitializeComponent();
		}
	}
}
