using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using DALSAFEN.StubDevice;
using DALSAFEN.StubServer;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("DALSAFEN.Tests.Support.PhoneCollectionLast", "DALSAFEN.Tests")]

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// The one phone running the app in a test process: the app keeps process-wide state (its container, the
    /// Xamarin.Forms platform, the Android system), so the tests that drive the app from its start share it.
    /// It has its own stub server (instance DALSAFEN_TEST_INSTANCE + 1), so that what the running app does in the
    /// background (syncs, uploads, messages) does not reach the server of the other tests.
    /// Its data folder is a temporary folder, removed when the process ends; background jobs run every 2 s.
    /// </summary>
    public static class AppPhone
    {
        private static readonly object StartLock = new object();
        private static Phone _phone;

        public const string CompanySelection = "Select a Company";
        public const string OperatorLogin = "Operator PIN";
        public const string Welcome = "Welcome back";
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>The screen the app settled on after its start (the company selection on a new phone).</summary>
        public static string FirstScreen { get; private set; }

        /// <summary>The phone's stub server.</summary>
        public static ServerHost Server { get; private set; }

        public static int ServerInstance { get; } = (int.Parse(Environment.GetEnvironmentVariable("DALSAFEN_TEST_INSTANCE") ?? "2") + 1) % 10;

        public static Phone Start()
        {
            lock (StartLock)
            {
                if (_phone != null)
                    return _phone;
                Server = ServerHost.StartAsync("--instance", ServerInstance.ToString()).GetAwaiter().GetResult();
                var dataFolder = Path.Combine(Path.GetTempPath(), "dalsafen-phone-" + Guid.NewGuid().ToString("N"));
                _phone = new Phone(new PhoneOptions { DataFolder = dataFolder, ApiInstance = ServerInstance, JobPeriod = TimeSpan.FromSeconds(2) });
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    _phone.Dispose();
                    Server.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(10));
                    try { Directory.Delete(dataFolder, true); }
                    catch (IOException) { }
                };
                _phone.Start();
                try { FirstScreen = _phone.WaitFor(CompanySelection, Timeout); }
                catch (TimeoutException) { FirstScreen = _phone.Show(); }
                return _phone;
            }
        }

        /// <summary>
        /// Signs in from the company selection with the company and operator PINs (ending the operator's session on
        /// another device, and accepting the privacy policy, when the app asks); returns the welcome menu.
        /// </summary>
        public static string SignIn(Phone phone, string companyPin, string operatorPin)
        {
            ToCompanySelection(phone);
            phone.Type("Entry", companyPin);
            phone.Tap("Continue");
            phone.WaitFor(OperatorLogin, Timeout);
            phone.Type("Entry", operatorPin);
            phone.Tap("Login");
            var screen = phone.WaitUntil(s => s.Contains(Welcome) || s.Contains("Agree") || s.Contains("still logged in"), Timeout, "show the menu or a question");
            if (screen.Contains("still logged in"))
            {
                phone.Tap("Ok");
                screen = phone.WaitUntil(s => s.Contains(Welcome) || s.Contains("Agree"), Timeout, "show the menu or the privacy policy");
            }
            if (!screen.Contains(Welcome))
                phone.Tap("Agree");
            phone.WaitFor(Welcome, Timeout);
            return phone.Show();
        }

        /// <summary>Posts JSON to the phone's stub server, as the office or the fleet manager does on the web (README).</summary>
        public static void Post(string path, string json)
        {
            using (var client = new HttpClient())
                client.PostAsync(Server.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        /// <summary>Waits until the condition holds (something the screen does not show, such as what the server holds).</summary>
        public static void WaitUntil(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"Waited in vain for {what}");
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>How many times the data-sync job has run so far, by the phone's log.</summary>
        public static int SyncRuns(Phone phone) => phone.ReadLog().Split("In RunOnceAsync()").Length - 1;

        /// <summary>
        /// Back to the company selection: from the operator PIN screen by its Change button, otherwise by logging out
        /// as the menu's Log Out does.
        /// </summary>
        public static void ToCompanySelection(Phone phone)
        {
            var screen = phone.Show();
            if (screen.Contains(CompanySelection))
                return;
            if (screen.Contains("=== LoginView ==="))
            {
                phone.Tap("Change");
                phone.WaitFor(CompanySelection, Timeout);
                return;
            }
            var app = (DALSAFEN.Mobile.InTheField.App.App)Xamarin.Forms.Application.Current;
            var stateMachine = app.Container.GetInstance<DALSAFEN.Shared.Mobile.Framework.StateMachines.IStateMachine>();
            phone.OnMain(() => { _ = stateMachine.TransitionToLogout(null, true); });
            phone.WaitFor(CompanySelection, Timeout);
        }
    }

    /// <summary>The tests that drive the phone: one after another, and alone (the app's state is process-wide).</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class PhoneCollection
    {
        public const string Name = "Phone";
    }

    /// <summary>
    /// Runs the phone's tests after all others: the running app changes process-wide settings (the data folder, the
    /// log level) that the other tests read, and its background jobs go on.
    /// </summary>
    public class PhoneCollectionLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
            => testCollections.OrderBy(collection => collection.DisplayName == PhoneCollection.Name);
    }
}
