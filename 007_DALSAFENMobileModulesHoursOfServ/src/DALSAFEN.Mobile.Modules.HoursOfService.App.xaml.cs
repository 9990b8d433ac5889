using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Styles.xaml")]
    public partial class Styles : ResourceDictionary
    {
    }
}
