/*
 * Loads a XAML resource dictionary, compiled at build time, by calling InitializeComponent in its
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Styles : ResourceDictionary
	{
        public Styles ()
		{
			InitializeComponent ();
		}
	}
}
