using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.FormTemplates;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.Start
{
    /// <summary>The app from its start on the phone, against the stub server (seed: company PIN 1111, operator PIN 1234).</summary>
    [Collection(StubServerCollection.Name)]
    public class StartTests : IClassFixture<PhoneFixture>
    {
        private const string CompanySelectionMarker = AppPhone.CompanySelection;
        private const string WelcomeMarker = "Operator Safety";

        private readonly PhoneFixture _fixture;

        public StartTests(StubServerFixture server, PhoneFixture fixture)
        {
            _fixture = fixture;
            _fixture.StartOnce(server.Instance);
        }

        [Fact]
        public void Start_ShowsCompanySelection()
        {
            Assert.Contains(CompanySelectionMarker, _fixture.FirstScreen);
        }

        [Fact]
        public void CompanyPinThenOperatorPin_ReachWelcomeMenu()
        {
            var screen = SignIn();

            Assert.Contains(WelcomeMarker, screen);
            Assert.Empty(_fixture.Phone.Crashes);
        }

        [Fact]
        public void DataSyncJob_RunsOnItsScheduleAndSyncs()
        {
            SignIn();
            var phone = _fixture.Phone;
            var syncs = Count(phone.ReadLog(), "In RunOnceAsync()");

            // The job runs every 2 s on this phone; each run asks the coordinator for a sync.
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(20);
            while (Count(phone.ReadLog(), "In RunOnceAsync()") < syncs + 2 && DateTime.UtcNow < deadline)
                System.Threading.Thread.Sleep(200);

            Assert.True(Count(phone.ReadLog(), "In RunOnceAsync()") >= syncs + 2, "the data-sync job did not sync twice in 20 s at a 2 s period");
            Assert.Empty(phone.Crashes);
        }

        private static int Count(string text, string part)
        {
            var count = 0;
            for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal))
                count++;
            return count;
        }

        [Fact]
        public void PushMessage_ReachesItsHandler()
        {
            SignIn();
            var app = (DALSAFEN.Mobile.InTheField.App.App)Xamarin.Forms.Application.Current;

            var received = _fixture.Phone.Push(new Dictionary<string, string>
            {
                ["action"] = DownloadInspectionTemplateRequestMessage.ActionName,
                ["TEMPLATE_ID"] = "11"
            });
            System.Threading.Thread.Sleep(2000);

            // The handler downloaded the template: it is now there without the network.
            _fixture.Phone.SetNetwork(false);
            try
            {
                var template = app.Container.GetInstance<IFormTemplateService>().GetFormTemplateAsync(11).GetAwaiter().GetResult();
                Assert.Equal(1, received);
                Assert.NotNull(template);
            }
            finally
            {
                _fixture.Phone.SetNetwork(true);
            }
        }

        [Fact]
        public void SleepAndResume_KeepTheSession()
        {
            SignIn();

            _fixture.Phone.Sleep();
            _fixture.Phone.Resume();

            Assert.Contains(WelcomeMarker, _fixture.Phone.Show());
            Assert.DoesNotContain(CompanySelectionMarker, _fixture.Phone.Show());
        }

        private string SignIn() => AppPhone.SignIn(_fixture.Phone, "1111", "1234");
    }
}
