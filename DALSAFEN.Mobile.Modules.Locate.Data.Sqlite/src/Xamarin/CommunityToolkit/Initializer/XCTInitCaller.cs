namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Class which exists simply to call the Xamarin
    /// CommunityToolkit's Init() method.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Call Xamarin.CommunityToolkit.Helpers.XCT.Init().
        /// </summary>
        public void CallInit()
        {
            // Runs the toolkit's one-time setup; this class only forwards to it and adds nothing
            // of its own.
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
