/*
 * Code-behind for a Xamarin.Forms content page whose XAML is compiled at build time.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage :
        global::Xamarin.Forms.ContentPage {
        public AboutPage() {
            // Loads the page's XAML-defined content; it must run before named elements are used.
            this.InitializeComponent();
        }
    }
}
