/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnfinishedItemsView : ContentPage
    {
        public UnfinishedItemsView()
        {
            // Builds the controls declared in the paired XAML; named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
