using System.Net.Http;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
    /// <summary>
    /// Choose the unauthorized client for calls made before login.
    /// </summary>
    public interface IRestClientFactory
    {
        /// <summary>
        /// Gets an IRestClient WITHOUT a token attached to all requests.
        /// </summary>
        /// <param name="caller">Optional name for the call to help debug who is using this client</param>
        /// <returns>The unauthorized client.</returns>
        IRestClient GetUnauthorizedClient(string caller = null);

        /// <summary>
        /// Gets an IRestClient with the token for the current user attached (if logged in)
        /// </summary>
        /// <param name="caller">Optional name for the call to help debug who is using this client</param>
        /// <param name="overrideToken">Use a specific token for this client rather than the currently logged in user</param>
        /// <returns>The authorized client.</returns>
        IRestClient GetAuthorizedClient(string caller = null, string overrideToken = null);
    }
}
