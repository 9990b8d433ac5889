/*
 * Code-behind for a StackLayout whose content is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Safety.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperatorSafetyItemView : StackLayout
    {
        public OperatorSafetyItemView()
        {
            // Builds the children defined in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
