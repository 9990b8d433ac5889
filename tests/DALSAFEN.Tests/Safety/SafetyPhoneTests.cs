using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.Safety
{
    /// <summary>
    /// The safety module's score screen on the phone, against the phone's stub server, which computes score cards from
    /// the seeded trips and events (stubs/Server/Seed/safety.json, dated back from today).
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class SafetyPhoneTests
    {
        private const int Operator = 501;

        private readonly Phone _phone = AppPhone.Start();

        [Fact]
        public void ScoreScreen_ShowsThisWeeksScore_AndThisMonthsWhenSwitched()
        {
            AppPhone.SignIn(_phone, "1111", "1234");
            var today = DateTime.Today;

            _phone.Tap("Operator Safety");
            _phone.WaitFor("=== Score Card ===", AppPhone.Timeout);

            _phone.Pick("Picker", "This Current Week's Score");
            var week = Expected(today.AddDays(-(int)today.DayOfWeek), today);
            _phone.WaitUntil(s => s.Contains("Picker : This Current Week's Score") && Shows(s, week), AppPhone.Timeout, "show the week's " + string.Join(", ", week));

            _phone.Pick("Picker", "This Current Month's Score");
            var month = Expected(today.AddDays(1 - today.Day), today);
            _phone.WaitUntil(s => s.Contains("Picker : This Current Month's Score") && Shows(s, month), AppPhone.Timeout, "show the month's " + string.Join(", ", month));
        }

        /// <summary>
        /// The miles driven and the count of each event type in [start, end) as the server holds them, each as the card
        /// shows it (a heading and its value); the no-data message when the range holds neither.
        /// </summary>
        private static List<string> Expected(DateTime start, DateTime end)
        {
            var store = AppPhone.Server.Store;
            bool InRange(DateTime at) => at >= start && at < end;
            var miles = store.Where("safetyTrips", t => (int)t["OperatorId"] == Operator && InRange((DateTime)t["Date"])).Sum(t => (double)t["Miles"]);
            var events = store.Where("safetyEvents", e => (int)e["OperatorId"] == Operator && InRange((DateTime)e["OccurredOn"]))
                .GroupBy(e => (string)e["EventType"]).Select(g => $"{g.Key}\n{g.Count()}").ToList();
            if (miles == 0 && events.Count == 0)
                return new List<string> { "Score card update unavailable" };
            return events.Prepend($"Miles Driven\n{miles:N0}").ToList();
        }

        private static bool Shows(string screen, List<string> expected)
        {
            var lines = "\n" + string.Join("\n", screen.Split('\n').Select(l => l.Trim())) + "\n";
            return !lines.Contains("(busy...)") && expected.All(e => lines.Contains("\n" + e + "\n"));
        }
    }
}
