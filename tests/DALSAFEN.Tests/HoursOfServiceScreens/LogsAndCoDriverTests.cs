using System;
using System.Linq;
using System.Text.RegularExpressions;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace DALSAFEN.Tests.HoursOfServiceScreens
{
    /// <summary>The hours-of-service day log, approvals and co-driver screens, driven on the phone from the app's start.</summary>
    /// <remarks>The phone's stub server: company PIN 1111, driver PIN 1234 = operator 501, co-driver PIN 5678 = operator 502, rules in UTC.</remarks>
    [Collection(PhoneCollection.Name)]
    public class LogsAndCoDriverTests
    {
        private static readonly TimeSpan Timeout = AppPhone.Timeout;
        private const int Driver = 501;
        private const int CoDriver = 502;

        private readonly Phone _phone = AppPhone.Start();
        private readonly DALSAFEN.StubServer.Store _store = AppPhone.Server.Store;

        [Fact]
        public void OffDutyEventAddedToTheDaysLog_ShowsInTheGraphAndTheList()
        {
            // Half way through today (rules in UTC), so the time is past and the same minute as no other entry.
            var now = DateTimeOffset.UtcNow;
            var at = now.Date.AddMinutes(Math.Floor(now.TimeOfDay.TotalMinutes / 2));
            HosPhone.OpenMainTabs(_phone);
            _phone.Tap("Logs");
            _phone.WaitFor("Total on-duty time", Timeout);
            TapUntitled(2);   // the pencil, after the home button
            _phone.WaitFor("Add Event", Timeout);

            _phone.Tap("Add Event");
            _phone.WaitFor("Enter city", Timeout);
            _phone.Tap("Off Duty");
            _phone.Type("Time", at.ToString("HH:mm"));
            _phone.Type("Entry", "Columbus");
            _phone.Pick("Picker", "OH");
            _phone.Type("Editor", "Break at the yard");
            _phone.Tap("Submit");
            _phone.WaitFor("Columbus", Timeout);
            _phone.Tap("Save");
            _phone.WaitFor("Dialog", Timeout);
            _phone.Tap("Certify");

            var time = at.ToString("h:mm tt");
            var logs = _phone.WaitUntil(s => s.Contains("Total on-duty time") && s.Contains("Columbus"), Timeout, "show the day's log with the event");
            Assert.Contains($"{time} - Entered by driver OFF Columbus, Ohio", logs);
            Assert.Contains($"OffDuty {time}", logs.Split('\n').Single(line => line.Contains("Graph:")));
        }

        [Fact]
        public void EditLogs_OneEntryChangedAndAnotherDeleted_ReachTheServer()
        {
            // Five days back (rules in UTC), a day no other test logs: two events entered and certified, then the first
            // made sleeper berth and the second deleted through their rows' swipe actions.
            var day = DateTime.UtcNow.Date.AddDays(-5);
            OpenForEdits(day);
            AddEvent("On Duty", "01:00", "Columbus");
            AddEvent("Off Duty", "02:00", "Dayton");
            SaveAndCertify();
            TapUntitled(2);
            _phone.WaitFor("Dayton, Ohio", Timeout);

            TapSwipeOf("Dayton");
            _phone.WaitFor("Delete Event", Timeout);
            _phone.Tap("Delete Event");
            _phone.WaitFor("Dialog", Timeout);
            _phone.Tap("OK");
            _phone.WaitUntil(s => s.Contains("=== Dialog") && s.Contains("Entry:"), Timeout, "ask for the reason");
            _phone.Type("Entry", "Entered twice");
            _phone.Tap("Delete");
            _phone.WaitFor("Add Event", Timeout);
            TapSwipeOf("Columbus");
            _phone.WaitFor("Edit Event", Timeout);
            _phone.Tap("Sleeper Berth");
            _phone.Tap("Submit");
            _phone.WaitFor("SB Columbus", Timeout);
            SaveAndCertify();

            bool Held(string city, int code, int recordStatus) => _store.Find("hosLogEntries", e => (int)e["operatorId"] == Driver
                && ((DateTimeOffset)e["eventOccurredOn"]).UtcDateTime.Date == day && ((string)e["locationDescription"])?.StartsWith(city) == true
                && (int)e["eventCode"] == code && (int)e["recordStatus"] == recordStatus) != null;
            AppPhone.WaitUntil(() => Held("Columbus", 4, 2) && Held("Columbus", 2, 1) && Held("Dayton", 1, 2), "the server to hold the entry changed and the other deleted");
        }

        [Fact]
        public void EditLogs_EntryAfterAnEndedExemptionChanged_KeepsThatExemptionsClear()
        {
            // Four days back (rules in UTC), a day no other test logs, as the server holds it: personal conveyance
            // driven from Akron and cleared on going off duty in Canton, then on duty in Toledo, which is made
            // sleeper berth.
            var day = DateTime.UtcNow.Date.AddDays(-4);
            JObject Entry(string at, int type, int code, string city = null) => _store.Add("hosLogEntries", JObject.FromObject(new
            {
                entryId = Guid.NewGuid().ToString(), eventOccurredOn = new DateTimeOffset(day.Add(TimeSpan.Parse(at)), TimeSpan.Zero), eventType = type,
                eventCode = code, recordStatus = 1, recordOrigin = 2, motorCarrierId = 301, operatorId = Driver, @operator = new { id = Driver },
                locationDescription = city, locationDescriptionSource = 1
            }));
            Entry("01:00:00", 1, 3, "Akron, Ohio");
            Entry("01:00:05", 3, 1);
            var clear = Entry("02:00:00", 3, 0);
            Entry("02:00:05", 1, 1, "Canton, Ohio");
            Entry("05:00:00", 1, 4, "Toledo, Ohio");
            OpenForEdits(day);
            _phone.WaitFor("Toledo", Timeout);

            TapSwipeOf("Toledo");
            _phone.WaitFor("Edit Event", Timeout);
            _phone.Tap("Sleeper Berth");
            _phone.Type("Editor", "Slept");
            _phone.Tap("Submit");
            _phone.WaitFor("SB Toledo", Timeout);
            SaveAndCertify();

            AppPhone.WaitUntil(() => _store.Find("hosLogEntries", e => (int)e["operatorId"] == Driver && (int)e["eventCode"] == 2
                && ((string)e["locationDescription"])?.StartsWith("Toledo") == true) != null, "the server to hold the entry changed");
            Assert.Equal(1, (int)_store.Find("hosLogEntries", e => (string)e["entryId"] == (string)clear["entryId"])["recordStatus"]);
        }

        [Fact]
        public void DayCertifiedBeforeTheServerKnewIt_IsCertifiedOnTheServer()
        {
            // Six days back (rules in UTC), a day no other test logs: the server has it only once its first entry is
            // uploaded. With the network off, the day is certified while the phone knows it by no server id.
            var day = DateTime.UtcNow.Date.AddDays(-6);
            OpenForEdits(day);
            _phone.SetNetwork(false);
            try
            {
                AddEvent("On Duty", "03:00", "Akron");
                SaveAndCertify();
            }
            finally
            {
                _phone.SetNetwork(true);
            }

            // A pull on the uncertified logs downloads the days; the certification is uploaded once its day has an id.
            _phone.Tap("Approvals");
            _phone.Tap("Uncertified Logs");
            _phone.WaitFor("Uncertified Logs ===", Timeout);
            _phone.OnMain(() => HeadlessForms.Descendants(_phone.Snapshot().Page).OfType<ListView>().Single().RefreshCommand.Execute(null));
            AppPhone.WaitUntil(() => _store.Find("hosDutyDays", d => (int)d["operatorId"] == Driver && (DateTimeOffset)d["logDate"] == new DateTimeOffset(day, TimeSpan.Zero))?["certifiedOn"]?.Type is JTokenType.Date or JTokenType.String, "the server to hold the day certified");
        }

        [Fact]
        public void TodayThenYesterdayUncertified_AreCertifiedFromApprovals_YesterdayAsItsFirst()
        {
            var today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero);
            var yesterday = today.AddDays(-1);
            var days = new[] { today, yesterday }.Select(date => _store.Find("hosDutyDays", d => (int)d["operatorId"] == Driver && (DateTimeOffset)d["logDate"] == date)
                ?? _store.Add("hosDutyDays", new JObject { ["id"] = _store.NextId(), ["operatorId"] = Driver, ["logDate"] = date, ["logStartedOn"] = date, ["shippingNumber"] = null })).ToArray();
            foreach (var day in days)
                day["certifiedOn"] = null;
            HosPhone.OpenMainTabs(_phone);

            _phone.Tap("Approvals");
            _phone.WaitUntil(s => s.Contains("Uncertified Logs") && !s.Contains("Uncertified Logs 0"), Timeout, "count an uncertified log");
            _phone.Tap("Uncertified Logs");
            foreach (var day in days)
            {
                var date = (DateTimeOffset)day["logDate"];
                var label = date.ToString("MMMM d, yyyy");
                _phone.WaitFor(label, Timeout);
                _phone.Tap(label);
                _phone.WaitFor("Certify", Timeout);
                _phone.Tap("Certify");
                var dialog = _phone.WaitFor("Dialog", Timeout);
                Assert.Contains("Alex Driver's Log", dialog);
                Assert.Contains($"from {date:MMMM dd, yyyy} to {date:MMMM dd, yyyy} are", dialog);
                _phone.Tap("Certify");

                _phone.WaitUntil(s => !s.Contains(label) && !s.Contains("Dialog"), Timeout, "drop the day from the uncertified logs");
                AppPhone.WaitUntil(() => day["certifiedOn"]?.Type is JTokenType.Date or JTokenType.String, "the server to hold the day certified");
            }
            // Today's certification, which starts where yesterday ends, is not counted with yesterday's.
            JObject Certification() => _store.Find("hosLogEntries", e => (int)e["operatorId"] == Driver && (int)e["eventType"] == 4 && (DateTimeOffset?)e["certifiedDriverLogStart"] == yesterday);
            AppPhone.WaitUntil(() => Certification() != null, "the server to hold yesterday's certification");
            Assert.Equal(1, (int)Certification()["eventCode"]);
        }

        [Fact]
        public void EditRequestFromTheOffice_IsAcceptedOnTheScreen()
        {
            HosPhone.OpenMainTabs(_phone);
            var at = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(-2).AddHours(10), TimeSpan.Zero);
            var id = _store.NextId();
            // Posted as the office does (README).
            var request = JObject.FromObject(new
            {
                id, requestedOn = DateTimeOffset.UtcNow.AddMinutes(-30), requestedBy = "office", logStartedOn = at.UtcDateTime.Date,
                @operator = new { id = Driver }, affectsLogDates = new[] { at.UtcDateTime.Date },
                Entries = new[] { new { entryId = Guid.NewGuid().ToString(), eventOccurredOn = at, eventType = 1, eventCode = 4, recordStatus = 3,
                    recordOrigin = 3, motorCarrierId = 301, @operator = new { id = Driver }, annotation = "Fuel stop", changeType = "Create" } }
            }).ToString();
            AppPhone.Post("/hoursofservice/office/edit-requests", request);

            // The app tells of the new request when it has downloaded it.
            _phone.WaitFor("Review Edit Requests", Timeout);
            _phone.Tap("Review Edit Requests");
            _phone.WaitFor(at.ToString("MMMM d, yyyy"), Timeout);
            TapLast(at.ToString("MMMM d, yyyy"));   // the row's own tap, inside the list cell
            _phone.WaitFor("Fuel stop", Timeout);
            _phone.Tap("Claim");
            _phone.WaitFor("Dialog", Timeout);
            _phone.Tap("Certify");

            AppPhone.WaitUntil(() => _store.Find("hosEditRequests", r => (int)r["id"] == id)["approvedOn"]?.Type is JTokenType.Date or JTokenType.String, "the server to hold the request approved");
        }

        [Fact]
        public void CoDriverAddedByPin_GetsATab_AndRemovingTakesItAway()
        {
            HosPhone.OpenMainTabs(_phone);
            _phone.Tap("Add Co-Driver");
            _phone.WaitFor("PIN", Timeout);
            _phone.Type("Entry", "5678");
            // The 2 s sync drops a co-driver whose joining the log does not hold yet (a moment's work): add just after a sync.
            var syncs = AppPhone.SyncRuns(_phone);
            AppPhone.WaitUntil(() => AppPhone.SyncRuns(_phone) > syncs, "a sync");
            _phone.Tap("Add Co-Driver");
            _phone.WaitUntil(s => s.Contains(HosPhone.Licence) || s.Contains(HosPhone.MainTabs), Timeout, "leave the PIN page");
            HosPhone.Checklist(_phone, screen => { });   // the co-driver's licence, when asked

            _phone.WaitFor("] Co-Driver", Timeout);
            _phone.Tap("Co-Driver");
            _phone.WaitFor("Sam Inspector", Timeout);
            TapUntitled(2);   // the remove icon, after the home button
            _phone.WaitFor("Remove Co-Driver", Timeout);
            _phone.Tap("Remove");

            _phone.WaitUntil(s => !s.Contains("] Co-Driver") && !s.Contains("Dialog"), Timeout, "drop the co-driver tab");
            _phone.Tap("Status");
            _phone.WaitFor("Add Co-Driver", Timeout);
            // The removal is recorded in both logs, each under its own operator.
            AppPhone.WaitUntil(() => new[] { Driver, CoDriver }.All(id => _store.Find("hosLogEntries", e => (int)e["operatorId"] == id && (int)e["eventType"] == 100 && (int)e["eventCode"] == 1) != null), "the server to hold both removal entries");
        }

        [Fact]
        public void CoDriver_StaysWhenTheDriverRests()
        {
            // Operator 2468 (id 503), whose log no other test writes: his first duty status is the rest itself.
            AppPhone.SignIn(_phone, "1111", "2468");
            _phone.Tap("Hours of Service");
            HosPhone.Checklist(_phone, screen => { });
            _phone.Tap("Add Co-Driver");
            _phone.WaitFor("PIN", Timeout);
            _phone.Type("Entry", "5678");
            _phone.Tap("Add Co-Driver");
            _phone.WaitUntil(s => s.Contains(HosPhone.Licence) || s.Contains(HosPhone.MainTabs), Timeout, "leave the PIN page");
            HosPhone.Checklist(_phone, screen => { });   // the co-driver's licence, when asked
            _phone.WaitFor("] Co-Driver", Timeout);

            _phone.Tap("Sleeper Berth");
            AppPhone.WaitUntil(() => _store.Find("hosLogEntries", e => (int)e["operatorId"] == 503 && (int)e["eventType"] == 1 && (int)e["eventCode"] == 2) != null, "the server to hold the sleeper berth");
            var syncs = AppPhone.SyncRuns(_phone);
            AppPhone.WaitUntil(() => AppPhone.SyncRuns(_phone) > syncs + 1, "two more syncs");

            Assert.Contains("] Co-Driver", _phone.Show());
            Assert.Null(_store.Find("hosLogEntries", e => (int)e["operatorId"] == 503 && (int)e["eventType"] == 100 && (int)e["eventCode"] == 1));
        }

        /// <summary>Taps the n-th thing on the screen that has no text (an icon).</summary>
        private void TapUntitled(int n)
        {
            _phone.Show();
            var item = _phone.Snapshot().Items.Where(i => string.IsNullOrWhiteSpace(i.Text)).ElementAt(n - 1);
            _phone.OnMain(item.Tap);
        }

        /// <summary>Opens the day on the Logs tab for edits.</summary>
        private void OpenForEdits(DateTime day)
        {
            HosPhone.OpenMainTabs(_phone);
            _phone.Tap("Logs");
            _phone.WaitFor("Total on-duty time", Timeout);
            _phone.Tap(day.ToString("MMM d "));
            TapUntitled(2);   // the pencil, after the home button
            _phone.WaitUntil(s => s.Contains(day.ToString("MMMM dd, yyyy")) && s.Contains("(Add Event)"), Timeout, "open the day's log for edits");
        }

        /// <summary>Adds an event, entered by hand in a city of Ohio, to the day's edits.</summary>
        private void AddEvent(string status, string time, string city)
        {
            _phone.Tap("Add Event");
            _phone.WaitFor("Enter city", Timeout);
            _phone.Tap(status);
            _phone.Type("Time", time);
            _phone.Type("Entry", city);
            _phone.Pick("Picker", "OH");
            _phone.Type("Editor", "Entered by hand");
            _phone.Tap("Submit");
            _phone.WaitFor(city + ", Ohio", Timeout);
        }

        /// <summary>Saves the day's edits, certifies the day and waits for the Logs tab.</summary>
        private void SaveAndCertify()
        {
            _phone.Tap("Save");
            _phone.WaitFor("Dialog", Timeout);
            _phone.Tap("Certify");
            _phone.WaitFor("Total on-duty time", Timeout);
        }

        /// <summary>Taps the swipe action listed under the row whose text holds the text.</summary>
        private void TapSwipeOf(string text)
        {
            _phone.Tap(Regex.Match(_phone.Show(), @"\] .*" + text + @".*\n\s*\[(\d+)\] Swipe").Groups[1].Value);
        }

        /// <summary>Taps the last thing on the screen whose text holds the text (the innermost of nested taps).</summary>
        private void TapLast(string text)
        {
            _phone.Show();
            var item = _phone.Snapshot().Items.Last(i => i.Text.Contains(text));
            _phone.OnMain(item.Tap);
        }
    }
}
