using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.HoursOfServiceScreens
{
    /// <summary>
    /// The hours-of-service module from the app's start on the phone, against its stub server (seed: company PIN 1111,
    /// operator PIN 1234 (id 501), carrier "North Haulage Inc" with Truck 12, whose gateway is GENX_123456789012).
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class ChecklistAndStatusTests
    {
        private const int OperatorId = 501;
        private readonly StubDevice.Phone _phone = AppPhone.Start();

        [Fact]
        public void Checklist_LicenceVehicleAndTrailer_LeadToTheMainTabs()
        {
            // The operator has no licence on file: the checklist asks for one.
            AppPhone.Server.Store.Remove("hosLicenses", licence => (int?)licence["operatorId"] == OperatorId);
            _phone.SetVehicle(null);
            AppPhone.SignIn(_phone, "1111", "1234");
            _phone.Tap("Hours of Service");

            var pages = new List<string>();
            var main = HosPhone.Checklist(_phone, screen => pages.Add(screen.Split('\n').First(line => line.StartsWith("==="))));
            pages.RemoveAll(page => page == HosPhone.Carrier || page.StartsWith("=== Dialog"));

            // The carrier (the only one is chosen by itself), the licence; no vehicle in range: the fleet list, Truck 12,
            // then no trailer.
            Assert.Equal(new[] { HosPhone.Licence, HosPhone.VehicleScan, HosPhone.VehicleScan, HosPhone.Trailer, HosPhone.MainTabs }, pages);
            Assert.Equal(new[] { "Status", "Logs", "Approvals", "More" }, Regex.Matches(main, @"^\[[1-4]\] (?:\d+ )?(\w+)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains(HosPhone.Truck, main);
            Assert.Single(AppPhone.Server.Store.Where("hosLicenses", licence => (int?)licence["operatorId"] == OperatorId));
        }

        [Fact]
        public void StatusTab_WhileDriving_ShowsTheRemainingDrivingTimeFalling()
        {
            Plugin.BLE.SimulatedVehicle gateway = null;
            try
            {
                var main = HosPhone.OpenMainTabs(_phone, "GENX_123456789012");
                gateway = _phone.Vehicle;
                var before = DrivingTimeLeft(main);
                Assert.True(before != null, main);

                gateway.SetIgnition(true);
                gateway.SetSpeed(80);

                // Shown in whole minutes: from 11:00 (rested) it shows 10:59 as soon as driving is logged (the tab
                // also works it out again each minute: the wait is shorter than that).
                var status = _phone.WaitUntil(s => s.Contains("\nStatus\nDriving\n") && DrivingTimeLeft(s) < TimeSpan.FromHours(11), TimeSpan.FromSeconds(30), "show Driving with less than 11:00 left");
                Assert.True(DrivingTimeLeft(status) <= before, status);
            }
            finally
            {
                // Stopped with the ignition off, the driver is on duty again (the next test signs in afresh).
                gateway?.SetSpeed(0);
                gateway?.SetIgnition(false);
                _phone.WaitUntil(s => !s.Contains("\nStatus\nDriving\n"), AppPhone.Timeout, "leave Driving");
                _phone.SetVehicle(null);
            }
        }

        [Fact]
        public void SelectLoggingExemption_ItsBackAndThePhonesBack_ReturnToAStatusTabThatShowsTheNextChange()
        {
            HosPhone.OpenMainTabs(_phone);

            foreach (var back in new Action[] { () => _phone.Tap("Back"), _phone.Back })
            {
                _phone.Tap("Select Logging Exemption");
                _phone.WaitFor("=== SelectLoggingExemptionPage ===", AppPhone.Timeout);
                back();

                // Less than the tab's minute between refreshes: the change shows because the tab refreshes on it.
                var next = _phone.WaitFor(HosPhone.MainTabs, AppPhone.Timeout).Contains("\nStatus\nOn Duty\n") ? "Off Duty" : "On Duty";
                _phone.Tap(next);
                _phone.WaitUntil(s => s.Contains($"\nStatus\n{next}\n"), TimeSpan.FromSeconds(30), "show " + next);
            }
        }

        /// <summary>The driving time left on the Status tab (none when it is not shown).</summary>
        private static TimeSpan? DrivingTimeLeft(string screen)
        {
            var left = Regex.Match(screen, @"^Driving\n(\d+):(\d\d)\nof 11 hrs$", RegexOptions.Multiline);
            return left.Success ? new TimeSpan(int.Parse(left.Groups[1].Value), int.Parse(left.Groups[2].Value), 0) : null;
        }

        [Fact]
        public void InspectionMode_FromTheStatusTab_ShowsTheLastEightDays()
        {
            HosPhone.OpenMainTabs(_phone);

            _phone.Tap("Roadside Inspection");

            var screen = _phone.WaitUntil(s => s.Contains("=== Roadside Inspection ===") && s.Contains("] Today "), AppPhone.Timeout, "show the days on the inspection screen");
            var days = Enumerable.Range(0, 7).Select(day => DateTime.Today.AddDays(day - 7).ToString("MMM d")).Append("Today");
            // A day may be marked "(reset)" where another phone test left a long rest in the shared driver's log.
            Assert.Equal(days, Regex.Matches(screen, @"^\[[1-8]\] (.+?)(?: \(reset\))? \d+:\d\d$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void InspectionMode_ShowsDrivingLoggedWhileItIsOpen()
        {
            int Logged(string entry) => Regex.Matches(_phone.ReadLog(), "Recorded Driver Log Entry: .* " + entry).Count;
            var drivings = Logged("OperatorDutyStatusChange Driving");
            Plugin.BLE.SimulatedVehicle gateway = null;
            try
            {
                HosPhone.OpenMainTabs(_phone, "GENX_123456789012");
                gateway = _phone.Vehicle;
                // The ignition is logged before the screen opens, so driving is the first entry logged while it is open.
                var ignitions = Logged("Engine Ignition On");
                gateway.SetIgnition(true);
                AppPhone.WaitUntil(() => Logged("Engine Ignition On") > ignitions, "the ignition to be logged");
                _phone.Tap("Roadside Inspection");
                _phone.WaitUntil(s => s.Contains("=== Roadside Inspection ===") && s.Contains("] Today "), AppPhone.Timeout, "show the inspection screen");
                // The screen's own first load of the days, which began before the driving, is let finish.
                System.Threading.Thread.Sleep(3000);

                gateway.SetSpeed(80);
                _phone.WaitUntil(s => s.Contains("=== Roadside Inspection ===") && Regex.IsMatch(s, @"^Graph: .*Driving [^,\n]+$", RegexOptions.Multiline), TimeSpan.FromSeconds(30), "show the driving on the inspection screen");
            }
            finally
            {
                var onDuty = Logged("OperatorDutyStatusChange OnDuty");
                gateway?.SetSpeed(0);
                gateway?.SetIgnition(false);
                if (Logged("OperatorDutyStatusChange Driving") > drivings)
                    AppPhone.WaitUntil(() => Logged("OperatorDutyStatusChange OnDuty") > onDuty, "leave Driving");
                _phone.SetVehicle(null);
            }
        }

        [Fact]
        public void InspectionMode_IsLeftWithTheDriversPin_NotWithAnother()
        {
            HosPhone.OpenMainTabs(_phone);
            _phone.Tap("Roadside Inspection");
            _phone.WaitFor("=== Roadside Inspection ===", AppPhone.Timeout);

            _phone.Back();
            _phone.WaitFor("=== SecondaryLoginPage ===", AppPhone.Timeout);
            _phone.Type("Entry", "5678");
            _phone.Tap("Continue");
            _phone.WaitFor("Invalid PIN", AppPhone.Timeout);
            // The driver's own PIN, on the phone that holds his session.
            _phone.Type("Entry", "1234");
            _phone.Tap("Continue");
            _phone.WaitFor(HosPhone.MainTabs, AppPhone.Timeout);
        }
    }
}
