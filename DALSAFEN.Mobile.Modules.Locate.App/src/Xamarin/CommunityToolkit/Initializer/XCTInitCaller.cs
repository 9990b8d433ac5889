/*
 * Calls the Community Toolkit's XCT.Init so the toolkit is set up whenever CallInit runs.
 */
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// 
    /// https://docs.microsoft.com/en-us/xamarin/community-toolkit/#setup
    /// 
    /// </summary>
    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
