using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Start
{
    /// <summary>The app from its start on the phone, against the stub server (the phone's stub server, seed: company PIN 1111, operator PIN 1234).</summary>
    [Collection(PhoneCollection.Name)]
    public class StartTests
    {
        private const string CompanySelectionMarker = AppPhone.CompanySelection;
        private const string WelcomeMarker = "Operator Safety";

        private readonly DALSAFEN.StubDevice.Phone _phone = AppPhone.Start();

        [Fact]
        public void Start_ShowsCompanySelectionAndUploadsTheInstallationWithItsDate()
        {
            Assert.Contains(CompanySelectionMarker, AppPhone.FirstScreen);

            // The app was installed when the phone first started, in this test run.
            JToken installed = null;
            AppPhone.WaitUntil(() => (installed = AppPhone.Server.Store.All("installations").SingleOrDefault()?["InstallationDate"])?.Type == JTokenType.Date, "the installation record with its date");
            Assert.InRange(((DateTime)installed).ToUniversalTime(), Process.GetCurrentProcess().StartTime.ToUniversalTime(), DateTime.UtcNow);
        }

        [Fact]
        public void DataSyncJob_RunsOnItsScheduleAndSyncs()
        {
            SignIn();
            var phone = _phone;
            var crashes = phone.Crashes.Count;
            var syncs = AppPhone.SyncRuns(phone);

            // The job runs every 2 s on this phone; each run asks the coordinator for a sync.
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(20);
            while (AppPhone.SyncRuns(phone) < syncs + 2 && DateTime.UtcNow < deadline)
                System.Threading.Thread.Sleep(200);

            Assert.True(AppPhone.SyncRuns(phone) >= syncs + 2, "the data-sync job did not sync twice in 20 s at a 2 s period");
            Assert.Equal(crashes, phone.Crashes.Count);
        }

        [Fact]
        public void PushMessage_ReachesItsHandler()
        {
            SignIn();
            var crashes = _phone.Crashes.Count;

            // Push data are text: the handler reads a GUID, a number and a flag from them and opens the inspection.
            var received = _phone.Push(new Dictionary<string, string>
            {
                ["action"] = InspectionRequestMessage.ActionName,
                ["CORE_ASSET_ID"] = "6f1c2a3e-5d47-4c1b-9a0e-2b7d8c9e0f12",
                ["ASSET_NAME"] = "Truck 12",
                ["TEMPLATE_ID"] = "11",
                ["IS_POST_TRIP"] = "true"
            });

            Assert.Equal(1, received);
            Assert.Contains("Service brakes work", _phone.WaitFor("Daily Vehicle Inspection", AppPhone.Timeout));
            Assert.Equal(crashes, _phone.Crashes.Count);
        }

        [Fact]
        public void SleepAndResume_KeepTheSession()
        {
            SignIn();

            _phone.Sleep();
            _phone.Resume();

            Assert.Contains(WelcomeMarker, _phone.Show());
            Assert.DoesNotContain(CompanySelectionMarker, _phone.Show());
        }

        private string SignIn() => AppPhone.SignIn(_phone, "1111", "1234");
    }
}
