using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    // This class calls XTC.Init();
    // Suppressing the message because we don't want to use the XCT.Init() method in code
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Redundancy", "RCS1213:Remove unused member declaration.", Justification = "Intentionally not using the XCT.Init() method because Xamarin.Forms is included later during the build")]
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Nothing in the shown code calls this method; the suppression attribute on the class
        /// keeps analyzers from flagging it as unused.
        /// </summary>
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
