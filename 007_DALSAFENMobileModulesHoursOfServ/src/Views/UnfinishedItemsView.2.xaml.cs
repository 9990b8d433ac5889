using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnfinishedItemsView : ContentPage
	{
	    /// <summary>
	    /// Construct a UnfinishedItemsView 
	    /// </summary>
        public UnfinishedItemsView()
		{
			// Loads the compiled XAML layout; named elements exist only after this call.
			InitializeComponent();
		}
	}
}
