/*
 * Xamarin.Forms page whose layout is defined in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ReviewUncertifiedLogView : ContentPage
{
    public ReviewUncertifiedLogView()
    {
        // Builds the XAML-defined controls; named elements are null until this runs.
        InitializeComponent();
    }
}
