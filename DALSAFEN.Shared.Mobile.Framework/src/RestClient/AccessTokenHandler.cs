/*
 * Delegating HTTP handler that stamps a bearer token on each outgoing request. Unless a fixed
 * token was given through OverriddenToken, it first refreshes the security context's token when
 * that token is empty or past its expiry. It then sets the Authorization header and passes the
 * request on to the inner handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.RestClient
{
    /// <summary>
    /// Attaches our auth token for each call to server (those configured with auth token).
    /// </summary>
    internal class AccessTokenHandler : DelegatingHandler
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public string OverriddenToken { get; set; }

        public AccessTokenHandler(ISecurityContextAccessor securityContextAccessor, HttpMessageHandler handler = null) : base(handler ?? new HttpClientHandler())
        {
            _securityContextAccessor = securityContextAccessor;
            // GZip decompression is switched on only when the caller passes in an
            // HttpClientHandler, as RestClientFactory does.
            if (handler is HttpClientHandler ch)
            {
                ch.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(OverriddenToken))
            {
                // The comparison is made in UTC, so the device's time zone does not shift when a
                // token counts as expired.
                if (string.IsNullOrEmpty(_securityContextAccessor.Token) ||
                    _securityContextAccessor.TokenExpiration.UtcDateTime < DateTime.UtcNow)
                {
                    await _securityContextAccessor.RefreshToken();
                }
            }
            // When an override is set, the context token is neither refreshed nor read.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", OverriddenToken ?? _securityContextAccessor.Token);

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
