using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusTabView : TabContentView {
        public StatusTabView() {
            // Builds the markup layout; named elements from the markup are null until this runs.
            InitializeComponent();
        }
    }
}
