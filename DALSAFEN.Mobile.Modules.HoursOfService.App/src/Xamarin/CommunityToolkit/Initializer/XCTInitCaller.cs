using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// This purpose of this class is to allow calling Init on the CommunityToolkit even when the PackageId is lowercase.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calls the internal Init method in the CommunityToolkit
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}
