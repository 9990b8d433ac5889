/*
 * Wraps the toolkit's XCT.Init call in an instance method, CallInit.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public XCTInitCaller()
        {
        }

        public void CallInit() => Xamarin.CommunityToolkit.Helpers.XCT.Init();
    }
}
