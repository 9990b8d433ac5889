// Stand-in for Auth0.OidcClient.Auth0Client. The hosted login page is replaced by the browser stand-in, which hands
// over the e-mail and password the user would type there; the client then gets the tokens from {Domain}/oauth/token
// (grant_type "password") and signs out through {Domain}/v2/logout.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Auth0.OidcClient
{
    public class Auth0Client : IAuth0Client
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Auth0ClientOptions _options;

        public Auth0Client(Auth0ClientOptions options)
        {
            _options = options;
        }

        private string Authority => _options.Domain.Contains("://") ? _options.Domain.TrimEnd('/') : "https://" + _options.Domain;

        public async Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            var browser = _options.Browser ?? new ChromeCustomTabsBrowser(null);
            var page = await browser.InvokeAsync(new BrowserOptions($"{Authority}/authorize?client_id={Uri.EscapeDataString(_options.ClientId ?? "")}", $"{Authority}/callback"), cancellationToken);
            if (page.ResultType != BrowserResultType.Success)
                return new LoginResult { Error = page.ResultType.ToString(), ErrorDescription = page.Error };

            var body = new JObject
            {
                ["grant_type"] = "password",
                ["client_id"] = _options.ClientId,
                ["scope"] = _options.Scope,
                ["username"] = page.Username,
                ["password"] = page.Password
            };
            if (extraParameters != null)
                foreach (var property in JObject.FromObject(extraParameters).Properties())
                    body[property.Name] = property.Value;

            var response = await Http.PostAsync($"{Authority}/oauth/token", new StringContent(body.ToString(), Encoding.UTF8, "application/json"), cancellationToken);
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode)
                return new LoginResult { Error = (string)json["error"] ?? response.StatusCode.ToString(), ErrorDescription = (string)json["error_description"] };

            return new LoginResult
            {
                AccessToken = (string)json["access_token"],
                IdentityToken = (string)json["id_token"],
                RefreshToken = (string)json["refresh_token"],
                AccessTokenExpiration = DateTimeOffset.Now.AddSeconds((int?)json["expires_in"] ?? 0)
            };
        }

        public async Task<BrowserResultType> LogoutAsync(bool federated = false, object extraParameters = null, CancellationToken cancellationToken = default)
        {
            var response = await Http.GetAsync($"{Authority}/v2/logout?client_id={Uri.EscapeDataString(_options.ClientId ?? "")}{(federated ? "&federated" : "")}", cancellationToken);
            return response.IsSuccessStatusCode ? BrowserResultType.Success : BrowserResultType.HttpError;
        }
    }
}
