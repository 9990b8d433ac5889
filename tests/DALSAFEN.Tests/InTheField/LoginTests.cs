using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.InTheField
{
    /// <summary>
    /// A second login while a session is active, logout, email login and the data-usage report through the app's
    /// login services, against the stub server (seed: stubs/Server/Seed/inthefield.json); the screens' own path is
    /// in AppShell.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class LoginTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly PhoneContainer _services;
        private readonly ILoginService _login;

        public LoginTests(StubServerFixture server)
        {
            _server = server;
            // The in-the-field packages on a phone set to the stub server.
            _services = new PhoneContainer(server.Instance, new[] { "dalsafen.inthefield.db3", "dalsafen.inspect.db3" }, PhoneContainer.InTheField());
            _login = _services.GetInstance<ILoginService>();
        }

        public void Dispose() => _services.Dispose();

        [Fact]
        public async Task SecondLogin_FromAnotherDeviceWhileASessionIsActive_GetsTheActiveSessionAnswer_AndSucceedsWhenEndingIt()
        {
            await _login.TryLoginAsync(new PinLogin(101, "5678", endCurrentSession: true));

            var second = await _login.TryLoginAsync(new PinLogin(101, "5678", deviceId: "another-phone"));
            var ending = await _login.TryLoginAsync(new PinLogin(101, "5678", endCurrentSession: true, deviceId: "another-phone"));

            Assert.True(second.IsUnauthorized);
            Assert.False(second.IsLoginSuccessful);
            Assert.True(ending.IsLoginSuccessful);
            Assert.Single(_server.Store.Where("sessions", s => (int)s["OperatorId"] == 502));
        }

        [Fact]
        public async Task Logout_EndsTheSessionOnTheServer_AndClearsTheLoginType()
        {
            await _login.TryLoginAsync(new PinLogin(101, "1234", endCurrentSession: true));
            var sessionBefore = _server.Store.Find("sessions", s => (int)s["OperatorId"] == 501);
            var loginTypeBefore = _login.GetLoginType();

            var loggedOut = await _login.LogoutAsync();

            Assert.NotNull(sessionBefore);
            Assert.Equal(LoginType.OperatorPin, loginTypeBefore);
            Assert.True(loggedOut);
            Assert.Null(_server.Store.Find("sessions", s => (int)s["OperatorId"] == 501));
            Assert.False(_services.GetInstance<ISecurityContextAccessor>().IsActiveSession());
            Assert.Null(_login.GetLoginType());
        }

        [Fact]
        public async Task EmailLogin_ThroughTheSignInService_StartsTheSessionOfThatOperator()
        {
            Auth0.OidcClient.ChromeCustomTabsBrowser.SignInEmail = "robin@south.example";
            Auth0.OidcClient.ChromeCustomTabsBrowser.SignInPassword = "robin-pass";
            try
            {
                var response = await _login.EmailLoginAsync();

                Assert.Equal(EmailLoginResponse.Success, response);
                Assert.Equal(LoginType.Email, _login.GetLoginType());
                var user = _services.GetInstance<ISecurityContextAccessor>().User;
                Assert.Equal(601, user.Id);
                Assert.Equal(SeededScopes(601), user.MobileGroupScopes.OrderBy(s => s));
                Assert.True(await _login.LogoutAsync());
            }
            finally
            {
                Auth0.OidcClient.ChromeCustomTabsBrowser.SignInEmail = null;
                Auth0.OidcClient.ChromeCustomTabsBrowser.SignInPassword = null;
            }
        }

        [Fact]
        public async Task DataUsageSummary_IsBuiltFromTheStoredCallHistory()
        {
            var dataUsage = _services.GetInstance<IDataUsageService>();
            await dataUsage.PurgeAllHistory();
            await _login.TryLoginAsync(new PinLogin(101, "1234", endCurrentSession: true));

            var report = await dataUsage.SummarizeDataUsage();

            Assert.Contains("REST API Data usage report", report);
            Assert.Contains($"{_server.Url}/in-the-field/begin-session", report);
        }

        private string[] SeededScopes(int operatorId)
            => _server.Store.Find("operators", o => (int)o["Id"] == operatorId)["Scopes"].Values<string>().OrderBy(s => s).ToArray();
    }
}
