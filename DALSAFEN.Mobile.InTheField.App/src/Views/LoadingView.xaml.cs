/*
 * A page whose layout is compiled from XAML at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace DALSAFEN.Mobile.InTheField.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoadingView : ContentPage
	{
		public LoadingView ()
		{
			// Creates the elements declared in XAML, so it must run before the page shows
			// anything.
			InitializeComponent ();
		}
	}
}
