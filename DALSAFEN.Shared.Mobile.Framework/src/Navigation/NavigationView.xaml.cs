/*
 * Backs a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NavigationView : ContentView
  {
    public NavigationView()
    {
      // Builds the content declared in the XAML, so it must run in the constructor.
      InitializeComponent();
    }
  }
}
