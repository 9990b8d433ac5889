/*
 * Code-behind for a XAML-defined popup view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimExceptionView
    {
        public ClaimExceptionView()
        {
            // Builds the XAML-declared elements; named element fields stay null until this runs.
            InitializeComponent();
        }
    }
}
