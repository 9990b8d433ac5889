/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its paired, precompiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShippingDocumentsListView : ContentPage
	{
		public ShippingDocumentsListView ()
		{
			// Builds the XAML-declared controls, so it must run before any code uses them.
			InitializeComponent ();
		}
    }
}
