using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Wraps the toolkit's initialization so it can be called as an instance method.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Initialize the Community Toolkit
        /// </summary>
        public void CallInit()
        {
            // Call before toolkit features are used.
            XCT.Init();
        }
    }
}
