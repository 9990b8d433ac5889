/*
 * Code-behind for a tab view whose layout comes from compiled XAML, built when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Shared.Mobile.Framework.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApprovalsTabView : TabContentView
    {
        public ApprovalsTabView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
