// Stand-in for IdentityModel.OidcClient.Browser (IBrowser, BrowserOptions, BrowserResult, BrowserResultType): the page
// the sign-in runs in. Username/Password carry what the user typed on the (headless) login page.
using System.Threading;
using System.Threading.Tasks;

namespace IdentityModel.OidcClient.Browser
{
    public enum BrowserResultType
    {
        Success,
        HttpError,
        UserCancel,
        Timeout,
        UnknownError
    }

    public interface IBrowser
    {
        Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default);
    }

    public class BrowserOptions
    {
        public BrowserOptions(string startUrl, string endUrl)
        {
            StartUrl = startUrl;
            EndUrl = endUrl;
        }

        public string StartUrl { get; }
        public string EndUrl { get; }
    }

    public class BrowserResult
    {
        public BrowserResultType ResultType { get; set; }
        public string Response { get; set; }
        public string Error { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
