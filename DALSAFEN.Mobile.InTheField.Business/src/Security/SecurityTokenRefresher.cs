/*
 * Renews the session token when it is close to expiry. RefreshTokenIfNeeded checks the expiration
 * window and starts RefreshToken. That method posts the current bearer token to the auth server's
 * refresh path and, on a non-empty reply body, starts a new session with it. Callers wait at most
 * 30 seconds, and request errors are logged, not thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using Xamarin.Essentials;


namespace DALSAFEN.Mobile.InTheField.Business.Security
{
    internal class SecurityTokenRefresher : ISecurityTokenRefresher
    {
        /// <summary>
        /// A token expiring in 2 hours is refreshed, one expiring in 4 hours is not, and an already
        /// expired token is not.
        /// </summary>
        private static readonly TimeSpan AUTO_REFRESH_REMAINING_TIME = TimeSpan.FromHours(3);

        private static readonly TimeSpan WAIT_FOR_REFRESH_TIME = TimeSpan.FromSeconds(30);

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IServiceUriProvider _uriProvider;
        /// <summary>
        /// Keeps a second refresh from starting while one is being waited on. It is a plain field
        /// with no locking.
        /// </summary>
        private bool _isRefreshing = false;

        public SecurityTokenRefresher(ISecurityContextAccessor securityContextAccessor, IServiceUriProvider uriProvider)
        {
            _securityContextAccessor = securityContextAccessor;
            _uriProvider = uriProvider;
        }

        public async Task RefreshTokenIfNeeded()
        {
            if (_securityContextAccessor.TokenExpiration - DateTimeOffset.UtcNow < AUTO_REFRESH_REMAINING_TIME &&
                _securityContextAccessor.TokenExpiration > DateTimeOffset.UtcNow && !_isRefreshing)
            {
                _isRefreshing = true;
                var refreshTask = RefreshToken();
                var delayTask = Task.Delay(WAIT_FOR_REFRESH_TIME);
                // Whichever task finishes first ends the wait. If the delay wins, the refresh
                // keeps running unobserved, and the flag is still cleared, so a later call may
                // start another refresh.
                await Task.WhenAny(refreshTask, delayTask);
                _isRefreshing = false;
            }
        }

        private async Task RefreshToken()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Log.Debug("Couldn't refresh user token - no internet connection");
            }
            var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme: "Bearer", parameter: _securityContextAccessor.Token);
            var uriString = $"{_uriProvider.AuthServer}/in-the-field/refresh";
            var uri = new Uri(uriString);
            try
            {
                // The body is empty. The token is sent only in the Authorization header set above.
                var response = await client.PostAsync(uri, null);
                if (response.IsSuccessStatusCode)
                {
                    var jwtToken = await response.Content.ReadAsStringAsync();
                    // A non-success status or an empty body both fall through to the log line that
                    // reports the status code.
                    if (!string.IsNullOrEmpty(jwtToken))
                    {
                        _securityContextAccessor.StartSession(jwtToken);
                        Log.Info("Refreshed user token");
                        return;
                    }
                }
                Log.Info($"Failed to refresh user token - HTTP {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                // Request and read exceptions are logged and swallowed here, so the session keeps
                // its old token.
                Log.Error(ex, "Failed to refresh user token");
            }
        }
    }
}
