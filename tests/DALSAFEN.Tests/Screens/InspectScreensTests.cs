using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Tests.Inspect;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using InspectAsset = DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets.IAsset;

namespace DALSAFEN.Tests.Screens
{
    /// <summary>
    /// The inspect module's screens on the headless platform, driven through its states and view
    /// models as the phone's user drives them, against the stub server. Each test inspects a van of
    /// its own (added to the server's store for the test), so earlier inspections of the seeded
    /// assets do not stand in its way.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public sealed class InspectScreensTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly PhoneContainer _services;
        private readonly int _vanId;
        private readonly string _vanName;

        public InspectScreensTests(StubServerFixture server)
        {
            _server = server;
            _vanId = 900 + server.Store.NextId();
            _vanName = "Van " + _vanId;
            server.Store.Add("inspectAssets", new JObject
            {
                ["Id"] = _vanId, ["MobileGroupId"] = 101, ["CoreAssetId"] = Guid.NewGuid(), ["Name"] = _vanName,
                ["Description"] = "Panel van", ["BranchText"] = "North depot", ["VIN"] = "VIN" + _vanId, ["Plate"] = "VAN-" + _vanId
            });
            ((JArray)DailyTemplate["assetIds"]).Add(_vanId);
            _services = InspectServices.Create(server.Instance);
        }

        private JObject DailyTemplate => _server.Store.Find("formTemplates", t => (int)t["id"] == 11);

        public void Dispose()
        {
            _server.Store.Remove("inspectAssets", a => (int)a["Id"] == _vanId);
            ((JArray)DailyTemplate["assetIds"]).Where(id => (int)id == _vanId).ToList().ForEach(id => id.Remove());
            _services.Dispose();
        }

        [Fact]
        public async Task SelectAssetPickTemplate_FailACheckpointWithAPhoto_AndSubmit_TheServerHoldsIt()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = new Screens(_services, new MappingProfile());

                await InspectVanAsync(screens);

                var held = await WaitForServerInspection(screens);
                Assert.Equal(2, (int)held["StatusId"]);
                var checkpoints = held["Components"].SelectMany(c => c["Checkpoints"]).ToList();
                Assert.True((bool)checkpoints.Single(c => (string)c["Prompt"] == "Tread depth at least 1.6 mm")["IsFailure"]);
                Assert.Equal("front left", (string)checkpoints.Single(c => (string)c["Prompt"] == "Which tyre?")["Value"]);
                Assert.Equal("120400", (string)checkpoints.Single(c => (string)c["Prompt"] == "Odometer reading")["Value"]);
                var photoName = (string)checkpoints.Single(c => (int)c["TypeId"] == 2)["Value"];
                var image = _server.Store.Find("inspectImages", i => ((string)i["Path"]).EndsWith("/" + photoName));
                Assert.Equal(Screens.PhoneCamera.Picture, (byte[])image["Bytes"]);
            });
        }

        [Fact]
        public async Task NextInspectionOfTheAsset_AsksToSignOffTheFailedOne()
        {
            await LoginAsync();
            await HeadlessForms.OnMainThread(async () =>
            {
                using var screens = new Screens(_services, new MappingProfile());
                await InspectVanAsync(screens);
                await WaitForServerInspection(screens);

                Tap(screens, "New Inspection");
                var templates = await screens.WaitForPage<SelectFormTemplateView>(HasTemplates);
                PickDailyTemplate(templates);
                var signOff = await screens.WaitForPage<SignOffPriorInspectionView>(page => Screens.Texts(page).Contains("Tread depth at least 1.6 mm"));

                Assert.Contains(Screens.Elements(signOff).OfType<Button>(), b => b.Text == "Unresolved Issues" && b.IsVisible);
            });
        }

        /// <summary>
        /// Select Asset (module menu) → the van's row → its history → New Inspection → the daily
        /// template → brakes pass with a photo, tyres fail (front left) with the odometer → review →
        /// Complete.
        /// </summary>
        private async Task InspectVanAsync(Screens screens)
        {
            Tap(screens, "Select Asset");
            var select = await screens.WaitForPage<SelectAssetView>(page => Rows(page).Any(a => a.Id == _vanId));
            var list = Screens.Elements(select).OfType<ListView>().Single();
            var row = (ViewCell)list.ItemTemplate.CreateContent();
            row.BindingContext = Rows(select).Single(a => a.Id == _vanId);
            row.Parent = list;
            Screens.Tap(row.View);

            var history = await screens.WaitForPage<ViewAssetInspectionHistoryView>(page => Screens.Texts(page).Contains(_vanName));
            Assert.Contains("VAN-" + _vanId, Screens.Texts(history));
            Screens.Tap(history, "New Inspection");

            var templates = await screens.WaitForPage<SelectFormTemplateView>(HasTemplates);
            PickDailyTemplate(templates);

            var perform = await screens.WaitForPage<PerformInspectionView>();
            var brakes = Checkpoints(perform);
            brakes.Single(c => c.Prompt == "Service brakes work").IsFailed = false;
            ((ICommand)Property(perform.BindingContext, "RequestPhotoCommand")).Execute(brakes.Single(c => c.Type == CheckpointType.Photo));
            await screens.WaitForPage<PerformInspectionView>(page => Checkpoints(page).Single(c => c.Type == CheckpointType.Photo).LocalImageFile != null);
            Screens.Tap(perform, "Next");

            await screens.WaitForPage<PerformInspectionView>(page => Checkpoints(page).Any(c => c.Prompt == "Odometer reading"));
            var tyres = Checkpoints(perform);
            var tread = (IInspectionCheckpointWithDependencies)tyres.Single(c => c.Prompt == "Tread depth at least 1.6 mm");
            tread.IsFailed = true;
            tread.Dependencies.Single().Value = "front left";
            tyres.Single(c => c.Prompt == "Odometer reading").Value = "120400";
            Screens.Tap(perform, "Next");

            var review = await screens.WaitForPage<ReviewInspectionView>();
            Screens.Tap(review, "Complete");
        }

        private async Task<JObject> WaitForServerInspection(Screens screens)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            JObject held;
            while ((held = _server.Store.Find("inspections", i => (int)i["AssetId"] == _vanId)) == null
                   || !_server.Store.Where("inspectImages", i => ((string)i["Path"]).StartsWith($"/inspect/images/{held["Id"]}/")).Any())
            {
                Assert.True(DateTime.UtcNow < until, $"The inspection (with its photo) did not reach the server; the screen shows {screens.CurrentPage?.GetType().Name}, alerts: {string.Join(" | ", screens.Alerts)}, errors: {string.Join(" | ", screens.Errors)}");
                await Task.Delay(50);
            }
            return held;
        }

        private void Tap(Screens screens, string menuItem) =>
            screens.GetInstance<InspectionModule>().GetSubMenuItems().Single(m => m.Text == menuItem).Command.Execute(null);

        private static bool HasTemplates(SelectFormTemplateView page) =>
            Screens.Elements(page).OfType<ListView>().Single().ItemsSource?.Cast<IFormTemplate>().Any() == true;

        /// <summary>Selects the daily template's row, as the list's ItemSelected handler sees it.</summary>
        private static void PickDailyTemplate(SelectFormTemplateView page)
        {
            var list = Screens.Elements(page).OfType<ListView>().Single();
            list.SelectedItem = list.ItemsSource.Cast<IFormTemplate>().Single(t => t.Name == "Daily Vehicle Inspection");
        }

        private static InspectAsset[] Rows(SelectAssetView page) =>
            (Screens.Elements(page).OfType<ListView>().Single().ItemsSource as IEnumerable)?.Cast<IEnumerable>()
                .SelectMany(group => group.Cast<InspectAsset>()).ToArray() ?? new InspectAsset[0];

        private static IInspectionCheckpoint[] Checkpoints(PerformInspectionView page) =>
            ((IInspectionComponent)Property(page.BindingContext, "CurrentComponent")).Checkpoints.Cast<IInspectionCheckpoint>().ToArray();

        private static object Property(object source, string name) => source.GetType().GetProperty(name).GetValue(source);

        private async Task LoginAsync()
        {
            var attempt = await _services.GetInstance<ILoginService>().TryLoginAsync(new PinLogin());
            Assert.True(attempt.IsLoginSuccessful);
        }

        private sealed class PinLogin : ILoginServiceRequest
        {
            public string DeviceId => "test-phone";
            public int MobileGroupId => 101;
            public string OperatorPIN => "1234";
            public bool ShouldEndCurrentSession => true;
        }
    }
}
