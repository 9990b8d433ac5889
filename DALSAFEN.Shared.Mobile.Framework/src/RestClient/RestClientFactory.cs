/*
 * Hands out RestClient instances over two HttpClients that are built once per factory. The
 * unauthorized client goes straight to the certificate-checking handler. The authorized one first
 * passes through AccessTokenHandler, which adds and refreshes the bearer token from the shared
 * security context. Each Get call creates a new RestClient, but those clients reuse these
 * HttpClients.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.RestClient
{
    public class RestClientFactory : IRestClientFactory
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly HttpClient _unauthorizedClient;
        private readonly HttpClient _authorizedClient;

        public RestClientFactory(ISecurityContextAccessor securityContextAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
            _unauthorizedClient = new HttpClient(new IgnoreAndroidSslErrorHandler());
            _authorizedClient = new HttpClient(new AccessTokenHandler(_securityContextAccessor, new IgnoreAndroidSslErrorHandler()));
        }

        /// <inheritdoc/>
        public IRestClient GetUnauthorizedClient(string caller = null)
        {
            return new RestClient(_unauthorizedClient, caller, _securityContextAccessor);
        }

        /// <inheritdoc/>
        public IRestClient GetAuthorizedClient(string caller = null, string overrideToken = null)
        {
            if(!string.IsNullOrEmpty(overrideToken))
            {
                // A non-empty override token gets its own new HttpClient, whose handler always
                // sends that token and never refreshes it; the shared authorized client is left
                // untouched.
                return new RestClient(new HttpClient(new AccessTokenHandler(_securityContextAccessor, new IgnoreAndroidSslErrorHandler()) { OverriddenToken = overrideToken }), caller, _securityContextAccessor);
            }
            return new RestClient(_authorizedClient, caller, _securityContextAccessor);
        }
    }
}
