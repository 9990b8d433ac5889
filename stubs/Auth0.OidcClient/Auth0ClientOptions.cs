// Stand-in for Auth0.OidcClient.Auth0ClientOptions: the settings the app builds its sign-in client from.
using IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient
{
    public class Auth0ClientOptions
    {
        /// <summary>The sign-in host, e.g. "secure.example.com" (https is assumed) or a full "http://localhost:5082".</summary>
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; } = "openid profile email";
        public bool LoadProfile { get; set; } = true;
        public IBrowser Browser { get; set; }
    }
}
