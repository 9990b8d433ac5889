// Stand-in for Xamarin.CommunityToolkit.UI.Views.TabStripPlacement (Xamarin.CommunityToolkit package): where TabView puts its tab strip.
namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement
    {
        Top,
        Bottom
    }
}
