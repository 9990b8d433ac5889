/*
 * Signs the user in through Auth0 and turns the resulting access token into the app's session.
 * LoginAsync first tries AcquireTokenSilent, which posts the refresh token kept in secure storage
 * to the domain's /oauth/token endpoint, and falls back to LoginInteractively, which runs the
 * browser flow through a cached Auth0 client and stores the new refresh token. Both paths parse
 * JWT claims into a user and a mobile group and start a session on the security context. On
 * success the silent method becomes the context's refresh delegate and OnLogin fires; a successful
 * LogoutAsync clears the stored token and fires OnLogout.
 */
using Auth0.OidcClient;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Net;

namespace DALSAFEN.Mobile.InTheField.Business.Services
{
    public class EmailLoginService : IEmailLoginService
    {
        /// <summary>
        /// Secure storage key for the refresh token: written only by LoginInteractively, read by
        /// LoginAsync, HasPersistedRefreshToken and AcquireTokenSilent, and removed only by a
        /// successful LogoutAsync.
        /// </summary>
        private const string REFRESH_TOKEN_SECURE_STORE_KEY = "DALSAFEN.Mobile.InTheField.Business.Services.EmailLoginService.auth0-refresh-token";

        private readonly IAuthConfigService _authConfigService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IServiceUriProvider _serviceUriProvider;
        private readonly IRestClientFactory _restClientFactory;
        private readonly IAuth0ClientFactory _auth0ClientFactory;
        /// <summary>
        /// The cached client and the options it was built from; GetAuth0Client compares these
        /// options with the current config to decide whether to rebuild.
        /// </summary>
        private IAuth0Client _authClient;
        private Auth0ClientOptions _auth0ClientOptions;

        /// <summary>
        /// Handlers are held by Xamarin.Forms WeakEventManager instances, which keep subscribers
        /// only weakly, so a subscriber isn't kept alive by this service.
        /// </summary>
        public event EventHandler OnLogin { add { _onLoginEventManager?.AddEventHandler(value, nameof(OnLogin)); } remove { _onLoginEventManager?.RemoveEventHandler(value, nameof(OnLogin)); } }
        public event EventHandler OnLogout { add { _onLogoutEventManager?.AddEventHandler(value, nameof(OnLogout)); } remove { _onLogoutEventManager?.RemoveEventHandler(value, nameof(OnLogout)); } }

        private readonly Xamarin.Forms.WeakEventManager _onLoginEventManager = new Xamarin.Forms.WeakEventManager();
        private readonly Xamarin.Forms.WeakEventManager _onLogoutEventManager = new Xamarin.Forms.WeakEventManager();

        public EmailLoginService(IAuthConfigService authConfigService,
                                    ISecurityContextAccessor securityContextAccessor,
                                    IServiceUriProvider serviceUriProvider,
                                    IRestClientFactory restClientFactory,
                                    IAuth0ClientFactory auth0ClientFactory)
        {
            _authConfigService = authConfigService;
            _securityContextAccessor = securityContextAccessor;
            _serviceUriProvider = serviceUriProvider;
            _restClientFactory = restClientFactory;
            _auth0ClientFactory = auth0ClientFactory;
        }

        public async Task<EmailLoginResponse> LoginAsync()
        {
            // A stored value made only of whitespace counts as no token here.
            var hasStoredToken = !string.IsNullOrWhiteSpace(await Xamarin.Essentials.SecureStorage.GetAsync(REFRESH_TOKEN_SECURE_STORE_KEY));

            EmailLoginResponse response;

            // use the saved refresh token if we have one
            if(!hasStoredToken)
            {
                Log.Verbose(nameof(EmailLoginService) + ".LoginAsync() - refresh token not found");
                response = await LoginInteractively();
            }
            else
            {
                Log.Verbose(nameof(EmailLoginService) + ".LoginAsync() - refresh token found");
                // A missing or rejected token falls back to the interactive flow, whose success
                // overwrites the stored token.
                var loginWasSuccessful = await AcquireTokenSilent();
                if (loginWasSuccessful)
                {
                    Log.Verbose(nameof(EmailLoginService) + ".LoginAsync() - refresh token found, auto login successful");
                    response = EmailLoginResponse.Success;
                }
                else
                {
                    Log.Verbose(nameof(EmailLoginService) + ".LoginAsync() - refresh token found, but auto login failed");
                    response = await LoginInteractively();
                }
            }

            //Perform custom on login functionality if login was successful
            if (response == EmailLoginResponse.Success)
            {
                // The security context is handed AcquireTokenSilent so it can renew the session
                // later with the stored refresh token; this is registered only after a successful
                // login, whichever path produced it.
                _securityContextAccessor.SetRefreshTokenDelegate(AcquireTokenSilent);

                // OnLogin is raised only for Success; cancel, unauthorized and failure results
                // return without raising it.
                _onLoginEventManager?.HandleEvent(this, EventArgs.Empty, nameof(OnLogin));
            }

            return response;
        }

        public async Task<bool> LogoutAsync()
        {
            var client = GetAuth0Client();
            // Federated logout (true) is tried first; if the user cancels that browser step, a
            // plain logout is attempted instead.
            BrowserResultType result = await client.LogoutAsync(true);
            if (result == BrowserResultType.UserCancel)
            {
                Log.Info("User canceled federated logout, finishing with unfederated log out");
                result = await client.LogoutAsync(false);
                Log.Info($"Unfederated logout result {result}");
            }
            // Any result other than Success leaves the refresh token stored and OnLogout unraised,
            // so a later LoginAsync can still sign in silently.
            if(result != BrowserResultType.Success)
            {
                Log.Error($"Error logging out: {result}");
                return false;
            }

            // With the key gone, the next LoginAsync takes the interactive path.
            Xamarin.Essentials.SecureStorage.Remove(REFRESH_TOKEN_SECURE_STORE_KEY);
            _onLogoutEventManager?.HandleEvent(this, EventArgs.Empty, nameof(OnLogout));
            
            return true;
        }

        public async Task<bool> HasPersistedRefreshToken()
        {
            return !string.IsNullOrEmpty(await Xamarin.Essentials.SecureStorage.GetAsync(REFRESH_TOKEN_SECURE_STORE_KEY));
        }

        private async Task<EmailLoginResponse> LoginInteractively()
        {
            try
            {
                Log.Verbose($"{nameof(EmailLoginService)}.{nameof(LoginInteractively)}() - started");
                // The Auth0 client sends this anonymous object's properties as extra authorize
                // parameters, here the audience from the current config.
                var parameters = new
                {
                    audience = _authConfigService.GetCurrentConfig().Audience
                };

                var result = await GetAuth0Client().LoginAsync(parameters);

                if (result.IsError)
                {
                    // Cancellation is recognised by the exact error text and unauthorized by a
                    // substring; any other error is a general failure.
                    if (result?.Error == "UserCancel")
                    {
                        Log.Info("User cancelled login");
                        return EmailLoginResponse.UserCanceled;
                    }
                    
                    if (result?.Error?.Contains("unauthorized") == true)
                    {
                        Log.Info("User is not authorized to use this application. Logging them out");
                        // If this logout succeeds it removes the stored refresh token, so the next
                        // LoginAsync goes straight to the interactive flow.
                        await LogoutAsync();
                        
                        return EmailLoginResponse.Unauthorized;
                    }

                    Log.Error("Error logging in: " + result.Error + " - " + result.ErrorDescription);
                    return EmailLoginResponse.Failure;
                }

                // The token is saved before the access token is parsed, so if parsing below
                // throws, the method returns Failure but the new refresh token stays stored.
                await Xamarin.Essentials.SecureStorage.SetAsync(REFRESH_TOKEN_SECURE_STORE_KEY, result.RefreshToken);

                //get user from token
                Log.Verbose($"{nameof(EmailLoginService)}.{nameof(LoginInteractively)}() - Parsing token");
                var user = GetUserFromToken(result.AccessToken);
                _securityContextAccessor.MobileGroup = GetMobileGroupFromToken(result.AccessToken);
                _securityContextAccessor.StartSession(user, result.AccessTokenExpiration);
                Log.Verbose($"{nameof(EmailLoginService)}.{nameof(LoginInteractively)}() - login successful");
                
                return EmailLoginResponse.Success;
            }
            catch (Exception ex)
            {
                // Exceptions from the browser flow, storage or token parsing all end here and
                // become Failure.
                Log.Error(ex, "During login attempt");
            }

            return EmailLoginResponse.Failure;
}
        /// <summary>
        /// Returns false when no token is stored or the endpoint reports failure, and never deletes
        /// the stored token; the security context also calls it as its refresh delegate after
        /// login.
        /// </summary>
        private async Task<bool> AcquireTokenSilent()
        {
            string refreshToken = await Xamarin.Essentials.SecureStorage.GetAsync(REFRESH_TOKEN_SECURE_STORE_KEY);
            if (string.IsNullOrEmpty(refreshToken))
            {
                return false;
            }

            var client = _restClientFactory.GetUnauthorizedClient();

            // A domain given with its scheme (the local sign-in service is plain http) is used as is.
            var domain = _authConfigService.GetCurrentConfig().Domain;
            // A domain without "://" gets an https scheme prefixed, and the request targets that
            // base followed by /oauth/token.
            var request = new AuthorizationRequest(domain.Contains("://") ? domain : "https://" + domain, _authConfigService.GetCurrentConfig().ClientId, refreshToken);
            var result = await client.SendRequestAsync<AuthorizationResult>(request);

            if (!result.IsSuccessful)
            {
                Log.Warning("Error aquiring token silently");
                return false;
            }

            // AuthorizationResult has no refresh token field, so the stored refresh token is
            // reused unchanged on later renewals.
            var user = GetUserFromToken(result.Result.AccessToken);
            // Expiry counts from local now: an expires_in of 3600 gives a session ending one hour
            // after the response is handled.
            var expirationDate = DateTimeOffset.Now.AddSeconds(result.Result.ExpiresIn);
            _securityContextAccessor.MobileGroup = GetMobileGroupFromToken(result.Result.AccessToken);
            _securityContextAccessor.StartSession(user, expirationDate);
            return true;
        }

        private IUser GetUserFromToken(string accessToken)
        {
            // ReadToken only decodes the compact JWT; each value below is the first claim of that
            // type in its payload.
            var jwt = new JwtSecurityTokenHandler().ReadToken(accessToken) as JwtSecurityToken;
            // The id claim is the only one read without a null check, so a token lacking it throws
            // here; Convert.ToInt32 also throws on non-numeric text.
            var id = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/opid")).Value;
            var mgScopes = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/mgscopes"))?.Value;
            var name = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/dspnm"))?.Value;
            var picture = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/diurl"))?.Value;
            var oauthScopes = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("scope"))?.Value;
            var ouScopes = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/ouscopes"))?.Value;
            var userscopes = new List<string>();
            // The scope and ouscopes claims are split on single spaces and merged, then Distinct
            // drops repeats: "read write" and "write admin" give read, write, admin.
            // StringSplitOptions.None keeps the empty strings produced by doubled spaces.
            userscopes.AddRange(oauthScopes?.Split(' ', System.StringSplitOptions.None) ?? Enumerable.Empty<string>());
            userscopes.AddRange(ouScopes?.Split(' ', System.StringSplitOptions.None) ?? Enumerable.Empty<string>());
            return new LoginUser()
            {
                Id = Convert.ToInt32(id),
                Name = name,
                ImageUrl = picture,
                MobileGroupScopes = mgScopes?.Split(' ', System.StringSplitOptions.None),
                UserScopes = userscopes.Distinct(),                
                Token = accessToken
            };
        }

        private IMobileGroup GetMobileGroupFromToken(string accessToken)
        {
            var jwt = new JwtSecurityTokenHandler().ReadToken(accessToken) as JwtSecurityToken;
            // A missing mgid claim leaves id null, and Convert.ToInt32(null) returns 0, so the
            // group gets Id 0 rather than an error.
            var id = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals("https://is.melnotor.com/mgid"))?.Value;
            return new MobileGroup()
            {
                Id = Convert.ToInt32(id)
            };
        }

        /// <summary>
        /// A refresh-token grant, sent by POST as a JSON body to the base URL plus /oauth/token.
        /// </summary>
        private class AuthorizationRequest : IRestRequest
        {
            public AuthorizationRequest(string authBaseUrl, string clientId, string refreshToken)
            {
                var body = new JObject()
                {
                    ["grant_type"] = "refresh_token",
                    ["client_id"] = clientId,
                    ["refresh_token"] = refreshToken
                };
                Body = body.ToString();
                Uri = new Uri(authBaseUrl + "/oauth/token");
            }

            public string RequestMethod => "POST";
            public IEnumerable<HttpStatusCode> AllowedStatusCodes => null;
            public string Body { get; }
            public Uri Uri { get; }
            public Action<HttpResponseMessage> ErrorHandler { get; set; }
            public TimeSpan Timeout { get; set; }
            public IDictionary<string, string> Headers { get; set; }
        }

        /// <summary>
        /// Maps the snake_case fields of the token endpoint's JSON reply; only AccessToken and
        /// ExpiresIn are read.
        /// </summary>
        private class AuthorizationResult
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }
            [JsonProperty("scope")]
            public string Scope { get; set; }
            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
            [JsonProperty("token_type")]
            public string TokenType { get; set; }
        }

        private IAuth0Client GetAuth0Client()
        {
            var authConfig = _authConfigService.GetCurrentConfig();
            // The client is rebuilt when none exists yet or when the current config's domain,
            // client id or scope differ from those it was built with; otherwise login and logout
            // reuse the same instance.
            if(_authClient == null || _auth0ClientOptions == null || _auth0ClientOptions.Domain!=authConfig.Domain || _auth0ClientOptions.ClientId != authConfig.ClientId || _auth0ClientOptions.Scope != authConfig.Scope)
            {
                _auth0ClientOptions = new Auth0ClientOptions
                {
                    Domain = authConfig.Domain,
                    ClientId = authConfig.ClientId,
                    Scope = authConfig.Scope,
                    LoadProfile = true
                };
                _authClient = _auth0ClientFactory.CreateClient(_auth0ClientOptions);
            }

            return _authClient;
        }
    }
}
