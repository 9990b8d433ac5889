/*
 * Code-behind for a user guide page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserGuidePage : ContentPage
	{
	    /// <summary>
        /// Construct a UserGuidePage
        /// </summary>
        public UserGuidePage()
		{
			// Builds the XAML-declared elements, so any named ones are null until this call
			// returns.
			InitializeComponent ();
		}
	}
}
