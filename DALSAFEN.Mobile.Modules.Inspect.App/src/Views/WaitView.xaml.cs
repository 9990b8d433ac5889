/*
 * Page whose layout comes from XAML compiled at build time and loaded by the constructor.
 */
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WaitView : ContentPage
	{
		public WaitView ()
		{
			// Elements named in the XAML stay null until this call builds them.
			InitializeComponent ();
		}
	}
}
