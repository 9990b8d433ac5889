using System;
using System.Diagnostics;
using System.IO;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Start
{
    /// <summary>
    /// A reboot: the phone (stubs/Device) runs in processes of its own, as a phone switched off and on starts the app's
    /// process anew, against the stub server of the "Stub server" collection.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public class BootTests
    {
        private readonly StubServerFixture _server;

        public BootTests(StubServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AfterAReboot_ASignedInPairedPhone_TracksAndPublishesPositions_WithoutItsActivity()
        {
            var data = Path.Combine(Path.GetTempPath(), "dalsafen-boot-" + Guid.NewGuid().ToString("N"));
            // A phone with a known id (the Android stand-in keeps it in the phone's data folder), which the office has
            // paired with an asset.
            const string deviceId = "b007b007b007b007";
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "android-id"), deviceId);
            _server.Store.Upsert("deviceEnrollments", e => (string)e["DeviceId"] == deviceId,
                new JObject { ["DeviceId"] = deviceId, ["ShortCode"] = "BOOT01", ["AssetId"] = 1 });
            try
            {
                RunPhone(data, "", "type Entry 2222", "tap Continue", "type Entry 4321", "tap Login", "tap Ok", "tap Agree", "quit");
                var screen = RunPhone(data, "--boot --position 12.345,6.789", "wait 5", "screen", "quit");

                Assert.Contains("(notification) In The Field: In The Field is tracking your location", screen);
                Assert.Contains("(the app is closed", screen);
                AppPhone.WaitUntil(() => _server.Store.Find("mqttMessages", m => (string)m["Topic"] == "raw/device-status/v1/in-the-field/android"
                    && (double?)m["Payload"]["Data"]?["Latitude"] == 12.345) != null, "the position on the broker");
            }
            finally
            {
                try { Directory.Delete(data, true); }
                catch (IOException) { }
            }
        }

        /// <summary>Runs the phone with the commands on its standard input; returns what it showed.</summary>
        private string RunPhone(string data, string options, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Device.dll")}\" --data \"{data}\" --instance {_server.Instance} --job-period 2 {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var phone = Process.Start(start))
            {
                var screen = phone.StandardOutput.ReadToEndAsync();
                foreach (var command in commands)
                    phone.StandardInput.WriteLine(command);
                phone.StandardInput.Close();
                Assert.True(phone.WaitForExit(120000), "the phone did not quit");
                return screen.Result;
            }
        }
    }
}
