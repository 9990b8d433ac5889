/*
 * Calls the Xamarin Community Toolkit's XCT.Init when CallInit runs.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
