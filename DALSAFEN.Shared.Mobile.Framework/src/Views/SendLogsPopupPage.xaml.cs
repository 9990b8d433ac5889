/*
 * Popup page whose only code loads its XAML-compiled layout when it is constructed.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Shared.Mobile.Framework.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendLogsPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public SendLogsPopupPage()
        {
            // Controls named in the XAML stay null until this call builds them.
            InitializeComponent();
        }
    }
}
