using System.Net.Http;
using System.Net.Security;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.RestClient
{
    /// <summary>
    /// HTTP client handler with an explicit server certificate check on Android devices
    /// </summary>
    public class IgnoreAndroidSslErrorHandler : HttpClientHandler
    {
        public IgnoreAndroidSslErrorHandler()
        {
            // Only Android gets the custom callback. Other platforms keep the handler's default
            // certificate validation.
            if (Device.RuntimePlatform == "Android")
            {
                // The connection is accepted only when the platform reports no policy errors at
                // all.
                ServerCertificateCustomValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            }
        }
    }
}
