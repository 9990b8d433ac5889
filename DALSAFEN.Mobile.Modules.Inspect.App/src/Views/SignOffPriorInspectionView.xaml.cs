/*
 * Code-behind for a view compiled from XAML; its constructor only builds the declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignOffPriorInspectionView
    {
        public SignOffPriorInspectionView()
        {
			// Must run first, before any XAML-named element is touched.
			InitializeComponent ();
        }
    }
}
