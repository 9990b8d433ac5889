using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    // Forces init of XCT to occur in this dynamic module.
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            // Touches the toolkit so its initialization runs in this module.
            XCT.Init();
        }
    }
}
