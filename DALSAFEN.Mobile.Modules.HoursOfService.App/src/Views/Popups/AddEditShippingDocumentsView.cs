/*
 * A bottom drawer popup whose content is declared in XAML, compiled ahead of time, and built when
 * the constructor runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.XamarinForms.Effects;

using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditShippingDocumentsView : BottomDrawerPopup
    {
        public AddEditShippingDocumentsView()
        {
            // Creates the elements declared in the XAML; named elements are null until this call
            // returns.
            InitializeComponent();
        }
    }
}
