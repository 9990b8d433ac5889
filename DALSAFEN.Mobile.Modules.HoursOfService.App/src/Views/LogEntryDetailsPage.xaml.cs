/*
 * Content page whose layout is defined in XAML and compiled at build time.
 */
#nullable disable
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views {
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogEntryDetailsPage : global::Xamarin.Forms.ContentPage {
        
        public LogEntryDetailsPage() {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
