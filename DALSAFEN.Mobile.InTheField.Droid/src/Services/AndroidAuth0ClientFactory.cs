/*
 * Builds Auth0 clients for Android by setting the options' browser to a Chrome Custom Tabs browser
 * before passing the options to the Auth0Client constructor.
 */
using Android.Content;
using Auth0.OidcClient;
using DALSAFEN.Mobile.InTheField.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidAuth0ClientFactory : IAuth0ClientFactory
    {
        public IAuth0Client CreateClient(Auth0ClientOptions options)
        {
            // https://github.com/auth0/Auth0.OidcClient.Xamarin.Forms/blob/ad1ff551243f2256c83497dedf23921522da1ab5/sample/SampleApp/Droid/MainActivity.cs#L56
            options.Browser = new ChromeCustomTabsBrowser(null);
            return new Auth0Client(options);
        }
    }
}
