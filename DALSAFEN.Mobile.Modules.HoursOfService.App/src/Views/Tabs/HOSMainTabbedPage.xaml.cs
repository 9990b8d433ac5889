/*
 * Keeps the page's padding in step with the iOS safe area. When the page is taller than wide, it
 * applies the safe-area insets as padding; in landscape it clears them. The check runs on
 * appearing and on every size change, so a rotation re-evaluates it. Other platforms are left
 * untouched.
 */
using DALSAFEN.Shared.XamarinForms.Views;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOSMainTabbedPage : DynamicMenuItemsPage
    {
        public HOSMainTabbedPage()
        {
            InitializeComponent();

            // Re-runs the check whenever the page gets new bounds, such as after a rotation.
            SizeChanged += (s, e) =>
            {
                SetSafeArea();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Covers an appearance that brings no size change, when the handler above would not
            // fire.
            SetSafeArea();
        }

        private void SetSafeArea()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();

                // A square page, with width equal to height, takes the portrait branch.
                if (Width > Height)
                {
                    // Landscape
                    On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(false);
                    Padding = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
                    // The insets read above become padding on each edge, so a top inset of 44
                    // gives 44 units of top padding.
                    Padding = new Thickness(safeInsets.Left, safeInsets.Top, safeInsets.Right, safeInsets.Bottom);
                }
            }
        }
    }
}
