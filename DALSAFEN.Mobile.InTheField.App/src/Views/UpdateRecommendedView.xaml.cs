/*
 * Xamarin.Forms page whose content and layout come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.Views
{
    public partial class UpdateRecommendedView : ContentPage
    {
        public UpdateRecommendedView()
        {
            // Named XAML elements are usable only after this call returns.
            InitializeComponent();
        }
    }
}
