using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// This is sadly necessary until we can target a lower version than we do.
    /// This will call the XCT Init method (which we have to have an entry in each platform.
    /// Source source can be referenced from.
    /// <a href ="https://github.com/xamarin/XamarinCommunityToolkit/issues/1856#issuecomment-993380846"/>
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Calls into the .Init() method for the XCT.
        /// </summary>
        public void CallInit()
        {
            // Calls the toolkit's static Init; this method does nothing else, so the class exists
            // only for this call.
            XCT.Init();
        }
    }
}
