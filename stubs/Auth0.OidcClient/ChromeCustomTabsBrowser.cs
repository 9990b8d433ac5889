// Stand-in for Auth0.OidcClient.ChromeCustomTabsBrowser (the Android browser of the hosted login page). Headless, it
// shows no page: the e-mail and password the user types there come from SignInEmail/SignInPassword, which the device
// host sets (defaults: environment variables DALSAFEN_SIGNIN_EMAIL and DALSAFEN_SIGNIN_PASSWORD). None given = the user
// closed the page (UserCancel).
using System;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient
{
    public class ChromeCustomTabsBrowser : IBrowser
    {
        public static string SignInEmail { get; set; } = Environment.GetEnvironmentVariable("DALSAFEN_SIGNIN_EMAIL");
        public static string SignInPassword { get; set; } = Environment.GetEnvironmentVariable("DALSAFEN_SIGNIN_PASSWORD");

        public ChromeCustomTabsBrowser(object context)
        {
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(SignInEmail))
                return Task.FromResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });
            return Task.FromResult(new BrowserResult
            {
                ResultType = BrowserResultType.Success,
                Response = options.EndUrl,
                Username = SignInEmail,
                Password = SignInPassword
            });
        }
    }
}
