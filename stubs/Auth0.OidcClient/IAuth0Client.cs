// Stand-in for Auth0.OidcClient.IAuth0Client: interactive sign-in and sign-out.
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient
{
    public interface IAuth0Client
    {
        Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default);
        Task<BrowserResultType> LogoutAsync(bool federated = false, object extraParameters = null, CancellationToken cancellationToken = default);
    }
}
