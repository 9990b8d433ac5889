/*
 * Factory contract that turns Auth0ClientOptions into an IAuth0Client from the Auth0 OIDC client
 * library.
 */
using Auth0.OidcClient;

namespace DALSAFEN.Mobile.InTheField.Common.Services
{
    public interface IAuth0ClientFactory
    {
        IAuth0Client CreateClient(Auth0ClientOptions options);
    }
}
