/*
 * Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.InTheField.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateRequiredView : ContentPage
    {

        public UpdateRequiredView()
        {
            // Builds the XAML-defined controls; they exist only after this call.
            InitializeComponent();
        }
    }
}
