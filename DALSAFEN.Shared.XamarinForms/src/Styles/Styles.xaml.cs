using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Shared.XamarinForms.Styles
{
    /// <summary>
    /// The shared styles (text, frames, buttons), merged into the application resources.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            InitializeComponent();
        }
    }
}
