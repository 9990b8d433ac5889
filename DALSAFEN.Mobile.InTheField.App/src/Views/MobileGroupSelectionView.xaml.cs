/*
 * Xamarin.Forms page backed by compiled XAML, with no logic beyond loading its markup.
 */
using Xamarin.Forms;
using static Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;
using DALSAFEN.Shared.MQTT;
using DALSAFEN.Mobile.InTheField.App.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileGroupSelectionView : ContentPage
    {
        public MobileGroupSelectionView()
        {
			// Builds the controls declared in XAML; named elements stay null until this runs.
			InitializeComponent();
        }
    }
}
