// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT (Xamarin.CommunityToolkit package): the init call every assembly makes.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>Keeps the toolkit assembly loaded; nothing else to set up off-device.</summary>
        public static void Init()
        {
        }
    }
}
