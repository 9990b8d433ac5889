using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Shared.XamarinForms.Styles
{
    /// <summary>
    /// The shared colours, merged into the application resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
