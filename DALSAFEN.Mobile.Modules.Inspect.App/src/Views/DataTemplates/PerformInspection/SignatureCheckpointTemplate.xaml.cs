/*
 * Code-behind for a content view whose layout is declared in its paired XAML, compiled ahead of
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls.PerformInspection;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignatureCheckpointTemplate : ContentView
	{
		public SignatureCheckpointTemplate ()
		{
			// Builds the controls declared in the XAML; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
