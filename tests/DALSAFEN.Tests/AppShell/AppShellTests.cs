using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.StubDevice;
using DALSAFEN.StubServer;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.AppShell
{
    /// <summary>
    /// The app's start, sign-in and menu on a phone against the stub server (seed: companies 1111 / 2222;
    /// operators 1234 (all modules) and 5678 (inspect) of 1111, 4321 of 2222).
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class AppShellTests
    {
        private const string CompanySelection = AppPhone.CompanySelection;
        private const string OperatorLogin = AppPhone.OperatorLogin;
        private const string Welcome = AppPhone.Welcome;
        private static readonly TimeSpan Timeout = AppPhone.Timeout;

        private readonly Phone _phone;

        public AppShellTests()
        {
            _phone = AppPhone.Start();
            AppPhone.ToCompanySelection(_phone);
        }

        [Fact]
        public void BlockedVersion_ShowsUpdateRequiredAndGoesNoFurther()
        {
            var screen = RelaunchAs("0.5");
            try
            {
                Assert.Contains("Update Required", screen);
                Task.Delay(2000).Wait();
                Assert.DoesNotContain(CompanySelection, _phone.Show());

                _phone.Tap("Close App");
                _phone.WaitFor("the app is closed", Timeout);
            }
            finally
            {
                RelaunchAs("1.0.0");
            }
        }

        [Fact]
        public void WarnedVersion_ShowsUpdateRecommendedAndContinueLeadsToCompanySelection()
        {
            var screen = RelaunchAs("0.9.5");
            try
            {
                Assert.Contains("Update Recommended", screen);

                _phone.Tap("Continue without updating");

                _phone.WaitFor(CompanySelection, Timeout);
            }
            finally
            {
                RelaunchAs("1.0.0");
            }
        }

        [Fact]
        public void CompanyPinThenOperatorPin_ReachWelcomeMenuWithTheOperatorsModules()
        {
            var screen = SignIn("1111", "5678");

            Assert.Contains("Inspect", screen);
            Assert.DoesNotContain("Operator Safety", screen);
            Assert.DoesNotContain("Hours of Service", screen);
        }

        [Fact]
        public void WrongPins_ShowTheErrors()
        {
            _phone.Type("Entry", "0000");
            _phone.Tap("Continue");
            Assert.Contains("Company was not found", _phone.WaitFor("not found", Timeout));

            _phone.Type("Entry", "1111");
            _phone.Tap("Continue");
            _phone.WaitFor(OperatorLogin, Timeout);
            _phone.Type("Entry", "9999");
            _phone.Tap("Login");

            var screen = _phone.WaitFor("Unable to log in.", Timeout);
            Assert.Contains(OperatorLogin, screen);
        }

        [Fact]
        public void PrivacyPolicy_DisagreeStaysAtLoginAndAgreeReachesTheMenu()
        {
            AppPhone.Server.Store.Remove("privacyPolicyAcceptances", a => (int)a["OperatorId"] == 601);

            EnterPins("2222", "4321");
            _phone.WaitFor("Agree", Timeout);
            _phone.Tap("Disagree");
            var screen = _phone.WaitFor(OperatorLogin, Timeout);
            Assert.DoesNotContain(Welcome, screen);
            Assert.Null(AppPhone.Server.Store.Find("privacyPolicyAcceptances", a => (int)a["OperatorId"] == 601));

            _phone.Type("Entry", "4321");
            _phone.Tap("Login");
            _phone.WaitFor("Agree", Timeout);
            _phone.Tap("Agree");

            _phone.WaitFor(Welcome, Timeout);
            Assert.NotNull(AppPhone.Server.Store.Find("privacyPolicyAcceptances", a => (int)a["OperatorId"] == 601));
        }

        [Fact]
        public void Logout_EndsTheSessionAndReturnsToCompanySelection()
        {
            SignIn("1111", "1234");
            Assert.NotNull(AppPhone.Server.Store.Find("sessions", s => (int)s["OperatorId"] == 501));

            _phone.Tap("Log Out");

            _phone.WaitFor(CompanySelection, Timeout);
            AppPhone.WaitUntil(() => AppPhone.Server.Store.Find("sessions", s => (int)s["OperatorId"] == 501) == null, "the session to end on the server");
        }

        [Fact]
        public async Task Settings_SwitchTheEnvironmentAndTheNextCallGoesToTheNewAddress()
        {
            var other = Enumerable.Range(1, 9).First(i => i != AppPhone.ServerInstance && IsPortFree(ServerHost.BasePort + i));
            await using var otherServer = await ServerHost.StartAsync("--instance", other.ToString());
            otherServer.Store.Add("mobileGroups", new JObject { ["Id"] = 900, ["Name"] = "West Cargo", ["PIN"] = "3333" });
            var environment = App.Container.GetInstance<IDalsafenEnvironmentManager>();
            try
            {
                // The hidden tap on the version offers the settings screen.
                _phone.Tap("v1.0.0");
                SignIn("1111", "1234");
                _phone.Tap("Settings");
                Assert.Contains("Environment", _phone.Show());

                _phone.Pick("Picker", other.ToString());
                _phone.Tap("< Back");
                _phone.WaitFor("Environment Changed", Timeout);
                _phone.Tap("OK");

                _phone.WaitFor(CompanySelection, Timeout);
                AppPhone.WaitUntil(() => environment.ApiInstance == other, "the new API instance");
                _phone.Type("Entry", "3333");
                _phone.Tap("Continue");
                Assert.Contains("West Cargo", _phone.WaitFor(OperatorLogin, Timeout));
            }
            finally
            {
                environment.ChangeDalsafenEnvironment(DalsafenEnvironment.Local, AppPhone.ServerInstance);
                await environment.SaveAsync();
                AppPhone.ToCompanySelection(_phone);
            }
        }

        [Fact]
        public void Settings_SendDatabasesMailsTheDatabasesWithTheirTablesAndRows()
        {
            _phone.Tap("v1.0.0");
            SignIn("1111", "1234");
            var mailsBefore = AppPhone.Server.Store.All("mails").Count;
            _phone.Tap("Settings");
            _phone.WaitFor("Send Databases", Timeout);

            _phone.Tap("Send Databases");
            _phone.WaitFor("Databases sent successfully", Timeout);
            _phone.Tap("OK");
            _phone.Tap("< Back");

            var attachment = AppPhone.Server.Store.All("mails")[mailsBefore]["Attachments"].Single();
            var folder = Directory.CreateTempSubdirectory().FullName;
            new ZipArchive(new MemoryStream((byte[])attachment["Content"])).ExtractToDirectory(folder);
            var databases = Directory.GetFiles(folder, "*.db3");
            Assert.Equal(4, databases.Length);
            foreach (var file in databases)
                using (var db = new SQLite.SQLiteConnection(file))
                    Assert.NotEqual(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'"));
            // The operator signed in is stored in the inspect module's database.
            using (var inspect = new SQLite.SQLiteConnection(Path.Combine(folder, "dalsafen.inspect.db3")))
                Assert.Equal(1, inspect.ExecuteScalar<int>("SELECT COUNT(*) FROM User WHERE Id = ?", 501));
            Directory.Delete(folder, true);
        }

        private static DALSAFEN.Mobile.InTheField.App.App App => (DALSAFEN.Mobile.InTheField.App.App)Xamarin.Forms.Application.Current;

        private string SignIn(string companyPin, string operatorPin) => AppPhone.SignIn(_phone, companyPin, operatorPin);

        private void EnterPins(string companyPin, string operatorPin)
        {
            _phone.Type("Entry", companyPin);
            _phone.Tap("Continue");
            _phone.WaitFor(OperatorLogin, Timeout);
            _phone.Type("Entry", operatorPin);
            _phone.Tap("Login");
        }

        /// <summary>Closes the app and opens it again with the given version installed; returns its first screen.</summary>
        private string RelaunchAs(string version)
        {
            Xamarin.Essentials.AppInfo.VersionString = version;
            for (var i = 0; i < 20 && !_phone.Snapshot().Text.Contains("the app is closed"); i++)
                _phone.Back();
            _phone.Resume();
            return _phone.WaitUntil(s => s.Contains("Update") || s.Contains(CompanySelection), Timeout, "start");
        }

        private static bool IsPortFree(int port)
        {
            try
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }
    }
}
