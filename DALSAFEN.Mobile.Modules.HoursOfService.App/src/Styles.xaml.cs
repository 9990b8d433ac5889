/*
 * Backs a XAML-defined resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent loads the XAML entries into this dictionary during construction.
        /// </summary>
        public Styles()
            => InitializeComponent();
    }
}
