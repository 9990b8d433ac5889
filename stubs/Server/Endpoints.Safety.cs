// Stand-in for the backend's safety service: an operator's score card for a date range, computed from the stored driving
// ("safetyTrips": OperatorId, Date, Miles) and safety events ("safetyEvents": OperatorId, OccurredOn, EventType). Seed documents
// may give "DaysAgo" instead of a date: it is counted back from the day the server starts, so the seed stays current.
// Score: 100 less 10 points per event per 100 miles (not below 0); rank among the operators of the same mobile group who
// have the safety module and drove or had events in the range. An operator without the safety module has no score card (400).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        private const string SafetyScope = "safety:module";

        static partial void MapSafety(WebApplication app, Store store)
        {
            foreach (var (collection, dateName) in new[] { ("safetyTrips", "Date"), ("safetyEvents", "OccurredOn") })
                foreach (var document in store.Where(collection, d => d["DaysAgo"] != null))
                    document[dateName] = DateTime.Today.AddDays(-(int)document["DaysAgo"]).AddHours(12);

            // The range is [startDate, endDate), in the app's own wall-clock time.
            app.MapPost("/scorecard/operator-safety-score-card", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var op = store.Find("operators", o => (int)o["Id"] == operatorId);
                if (op?["Scopes"]?.Values<string>().Contains(SafetyScope) != true)
                    return Results.BadRequest();
                var body = await ReadJson(request);
                var start = (DateTime)body["startDate"];
                var end = (DateTime)body["endDate"];

                var scores = store.Where("operators", o => (int)o["MobileGroupId"] == (int)op["MobileGroupId"] && o["Scopes"]?.Values<string>().Contains(SafetyScope) == true)
                    .Select(o => (Id: (int)o["Id"], Score: SafetyScore(store, (int)o["Id"], start, end)))
                    .Where(s => s.Score != null)
                    .ToList();
                var score = SafetyScore(store, operatorId.Value, start, end);
                var events = SafetyEvents(store, operatorId.Value, start, end);
                var months = new List<JObject>();
                for (var month = new DateTime(start.Year, start.Month, 1); month < end; month = month.AddMonths(1))
                {
                    var monthScore = SafetyScore(store, operatorId.Value, month < start ? start : month, month.AddMonths(1) > end ? end : month.AddMonths(1));
                    if (monthScore != null)
                        months.Add(new JObject { ["month"] = month.Month, ["score"] = monthScore });
                }

                return Json(new JObject
                {
                    ["operatorRank"] = score == null ? null : 1 + scores.Count(s => s.Score > score),
                    ["operatorScore"] = score,
                    ["totalOperatorCount"] = scores.Count,
                    ["milesDriven"] = SafetyMiles(store, operatorId.Value, start, end),
                    ["safetyInfractionEventTypes"] = new JArray(events.GroupBy(e => (string)e["EventType"])
                        .OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
                        .Select(g => new JObject { ["eventType"] = g.Key, ["numberOfEvents"] = g.Count() })),
                    ["safetyInfractionMonthlyScores"] = new JArray(months)
                });
            });
        }

        /// <summary>Null when the operator neither drove nor had an event in [start, end).</summary>
        private static int? SafetyScore(Store store, int operatorId, DateTime start, DateTime end)
        {
            var miles = SafetyMiles(store, operatorId, start, end);
            var events = SafetyEvents(store, operatorId, start, end).Count;
            if (events == 0 && miles == 0)
                return null;
            return miles == 0 ? 0 : Math.Max(0, 100 - (int)Math.Round(1000 * events / miles));
        }

        private static double SafetyMiles(Store store, int operatorId, DateTime start, DateTime end)
            => store.Where("safetyTrips", t => (int)t["OperatorId"] == operatorId && (DateTime)t["Date"] >= start && (DateTime)t["Date"] < end)
                .Sum(t => (double)t["Miles"]);

        private static IReadOnlyList<JObject> SafetyEvents(Store store, int operatorId, DateTime start, DateTime end)
            => store.Where("safetyEvents", e => (int)e["OperatorId"] == operatorId && (DateTime)e["OccurredOn"] >= start && (DateTime)e["OccurredOn"] < end);
    }
}
