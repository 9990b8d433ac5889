using System;
using System.Linq;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALSAFEN.Tests.Locate
{
    /// <summary>The locate module's status screen on the phone, against the phone's stub server.</summary>
    [Collection(PhoneCollection.Name)]
    public class LocatePhoneTests
    {
        private readonly Phone _phone = AppPhone.Start();

        [Fact]
        public void StatusScreen_ShowsTheEnrollmentCodeFromTheServer_AndThePairingOnceTheServerPairsIt()
        {
            AppPhone.SignIn(_phone, "1111", "1234");

            _phone.Tap("Locate");
            // The code the server gave this phone is on the screen.
            var screen = _phone.WaitUntil(s => s.Contains("Not Paired") && ServerHolds(Code(s)), AppPhone.Timeout, "show the device's code, not paired");
            var code = Code(screen);

            // The fleet manager pairs the device by its code with an asset, then the user taps the status to refresh it.
            AppPhone.Post("/field/device-enrollments", new JObject { ["shortCode"] = code, ["assetId"] = 1 }.ToString());
            _phone.Tap("Not Paired");

            screen = _phone.WaitUntil(s => s.Contains("Paired OK") && !s.Contains("Not Paired"), AppPhone.Timeout, "show the device paired");
            Assert.Equal(code, Code(screen));
        }

        /// <summary>The line under "Enrollment".</summary>
        private static string Code(string screen)
        {
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            var at = lines.IndexOf("Enrollment");
            return at >= 0 && at + 1 < lines.Count ? lines[at + 1] : null;
        }

        private static bool ServerHolds(string code) =>
            !string.IsNullOrEmpty(code) && AppPhone.Server.Store.Find("deviceEnrollments", e => (string)e["ShortCode"] == code) != null;
    }
}
