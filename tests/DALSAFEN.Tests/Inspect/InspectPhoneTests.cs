using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DALSAFEN.StubDevice;
using DALSAFEN.StubServer;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Inspect
{
    /// <summary>
    /// The inspect module's screens on the phone, from the welcome menu, against the phone's stub server. Each test
    /// inspects a van of its own (added to the server's store and to the daily template's assets), so the inspections
    /// of other tests do not stand in its way.
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public sealed class InspectPhoneTests : IDisposable
    {
        private const string TreadDepth = "Tread depth at least 1.6 mm";
        private static readonly TimeSpan Timeout = AppPhone.Timeout;

        private readonly Phone _phone = AppPhone.Start();
        private readonly Store _store = AppPhone.Server.Store;
        private readonly int _vanId;
        private readonly string _vanName;

        public InspectPhoneTests()
        {
            _vanId = _store.NextId();
            _vanName = "Van " + _vanId;
            _store.Add("inspectAssets", new JObject
            {
                ["Id"] = _vanId, ["MobileGroupId"] = 101, ["CoreAssetId"] = Guid.NewGuid(), ["Name"] = _vanName,
                ["Description"] = "Panel van", ["BranchText"] = "North depot", ["VIN"] = "VIN" + _vanId, ["Plate"] = "VAN-" + _vanId
            });
            ((JArray)DailyTemplate["assetIds"]).Add(_vanId);
        }

        private JObject DailyTemplate => _store.Find("formTemplates", t => (int)t["id"] == 11);

        public void Dispose()
        {
            _store.Remove("inspectAssets", a => (int)a["Id"] == _vanId);
            ((JArray)DailyTemplate["assetIds"]).Where(id => (int)id == _vanId).ToList().ForEach(id => id.Remove());
        }

        [Fact]
        public void SelectAssetPickTemplate_FailACheckpointWithAPhoto_AndSubmit_TheServerHoldsIt()
        {
            var photo = Path.Combine(Path.GetTempPath(), $"brake-pads-{_vanId}.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"));
            _phone.SetPhoto(photo);
            try
            {
                StartDailyInspection();

                _phone.WaitFor("Photo of the brake pads", Timeout);
                _phone.Tap("Pass");
                _phone.Tap("Take Photo");
                _phone.Show();
                _phone.Tap("Next");
                _phone.WaitFor(TreadDepth, Timeout);
                _phone.Tap("Fail");
                var screen = _phone.WaitFor("Which tyre?", Timeout);
                _phone.Type(ItemAfter(screen, "Which tyre?"), "front left");
                _phone.Type(ItemAfter(screen, "Odometer reading"), "120400");
                _phone.Tap("Next");
                Assert.Contains("Failed", _phone.WaitFor("Confirm Inspection", Timeout));
                _phone.Tap("Complete");
                _phone.WaitFor("Inspection History", Timeout);

                var held = WaitForServerInspection();
                Assert.Equal(2, (int)held["StatusId"]);
                var checkpoints = held["Components"].SelectMany(c => c["Checkpoints"]).ToList();
                Assert.True((bool)checkpoints.Single(c => (string)c["Prompt"] == TreadDepth)["IsFailure"]);
                Assert.Equal("front left", (string)checkpoints.Single(c => (string)c["Prompt"] == "Which tyre?")["Value"]);
                Assert.Equal("120400", (string)checkpoints.Single(c => (string)c["Prompt"] == "Odometer reading")["Value"]);
                var photoName = (string)checkpoints.Single(c => (int)c["TypeId"] == 2)["Value"];
                var image = _store.Find("inspectImages", i => ((string)i["Path"]).EndsWith("/" + photoName));
                Assert.Equal(File.ReadAllBytes(photo), (byte[])image["Bytes"]);
                // Hours of service keeps the completed inspection (it is told of it as the inspection is finished).
                Assert.DoesNotContain("While saving completed HOS inspection", _phone.ReadLog());
            }
            finally
            {
                _phone.SetPhoto(null);
                File.Delete(photo);
            }
        }

        [Fact]
        public void NextInspectionOfTheAsset_AsksToSignOffTheFailedOne()
        {
            // The van's last daily inspection, as the server holds it after the upload: its tread depth failed.
            _store.Add("inspections", new JObject
            {
                ["Id"] = _store.NextId(), ["MobileInspectionId"] = Guid.NewGuid(), ["StatusId"] = 2, ["AssetId"] = _vanId, ["AssetText"] = _vanName,
                ["FormTemplateId"] = 11, ["FormTemplateName"] = "Daily Vehicle Inspection", ["CreatedOn"] = DateTimeOffset.UtcNow.AddHours(-1),
                ["OperatorId"] = 501, ["OperatorText"] = "Alex Driver",
                ["Components"] = new JArray(new JObject
                {
                    ["Id"] = _store.NextId(), ["Name"] = "Tyres", ["SortOrder"] = 2, ["IconId"] = 2, ["componentId"] = 22, ["ExternalGuid"] = Guid.NewGuid(),
                    ["Checkpoints"] = new JArray(new JObject
                    {
                        ["Id"] = _store.NextId(), ["Prompt"] = TreadDepth, ["TypeId"] = 1, ["SortOrder"] = 1, ["IsFailure"] = true, ["IsRequired"] = true,
                        ["Value"] = "False", ["checkpointId"] = 303, ["ShouldAlertOnFailure"] = true, ["IsCritical"] = false, ["ExternalGuid"] = Guid.NewGuid()
                    })
                })
            });

            StartDailyInspection();

            var screen = _phone.WaitFor("Last Inspection", Timeout);
            Assert.Contains(TreadDepth, screen);
            Assert.Contains("(Unresolved Issues)", screen);
        }

        /// <summary>Sign in → Inspect → Select Asset → the van's row → its history → New Inspection → the daily template.</summary>
        private void StartDailyInspection()
        {
            AppPhone.SignIn(_phone, "1111", "1234");
            _phone.Tap("Inspect");
            _phone.WaitFor("Select Asset", Timeout);
            _phone.Tap("Select Asset");
            var screen = _phone.WaitFor(_vanName, Timeout);
            // The van's row, by its number (matched on the whole name, so no other van's name containing it is taken).
            _phone.Tap(Regex.Matches(screen, @"\[(\d+)\] " + _vanName + " ").Last().Groups[1].Value);
            _phone.WaitUntil(s => s.Contains("=== Asset History ===") && s.Contains("VAN-" + _vanId), Timeout, "show the van's history");
            _phone.Tap("New Inspection");
            _phone.WaitFor("Daily Vehicle Inspection", Timeout);
            _phone.Tap("Daily Vehicle Inspection");
        }

        /// <summary>The number of the first item on the screen after the line with the label.</summary>
        private static string ItemAfter(string screen, string label)
            => Regex.Match(screen.Substring(screen.IndexOf(label, StringComparison.Ordinal)), @"\[(\d+)\]").Groups[1].Value;

        private JObject WaitForServerInspection()
        {
            var until = DateTime.UtcNow + Timeout;
            JObject held;
            while ((held = _store.Find("inspections", i => (int)i["AssetId"] == _vanId)) == null
                   || !_store.Where("inspectImages", i => ((string)i["Path"]).StartsWith($"/inspect/images/{held["Id"]}/")).Any())
            {
                Assert.True(DateTime.UtcNow < until, "The inspection (with its photo) did not reach the server:\n" + _phone.Show());
                System.Threading.Thread.Sleep(100);
            }
            return held;
        }
    }
}
