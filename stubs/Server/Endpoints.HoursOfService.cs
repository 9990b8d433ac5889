// Stand-in for the backend's hours-of-service service: the GraphQL endpoint {Api}/hoursofservice/operator/graphql and the
// REST calls of the app's hours-of-service module, answered from the store. Uploaded log entries ("hosLogEntries") come
// back on download; each entry opens the operator's duty day of its UTC date ("hosDutyDays"), and a certification entry
// certifies that day. Seeded (Seed/hos.json): rule sets by mobile group ("hosRules"), motor carriers with their assets
// ("hosMotorCarriers"), licence types and states; office edit requests ("hosEditRequests"), unassigned drive time
// ("hosUnassignedTimes") and drive-time assignments ("hosAssignments") are what the office side added (posted to
// /hoursofservice/office/{kind}). Enum values are answered as numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using GraphQL;
using GraphQL.NewtonsoftJson;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        private static readonly Dictionary<string, Dictionary<string, int>> HosEnumValues = new Dictionary<string, Dictionary<string, int>>
        {
            ["eventType"] = new Dictionary<string, int> { ["NONE"] = 0, ["OPERATOR_DUTY_STATUS_CHANGE"] = 1, ["INTERMEDIATE_LOG"] = 2, ["DUTY_EXEMPTION_CHANGE"] = 3,
                ["RECORD_CERTIFICATION"] = 4, ["SESSION_STATUS_CHANGE"] = 5, ["ENGINE_POWER_STATE"] = 6, ["DIAGNOSTICS"] = 7, ["CO_DRIVER_CHANGE"] = 100, ["LOGGING_EXEMPTION_CHANGE"] = 101 },
            ["recordStatus"] = new Dictionary<string, int> { ["ACTIVE"] = 1, ["CHANGED"] = 2, ["CHANGE_REQUESTED"] = 3, ["CHANGE_REJECTED"] = 4 },
            ["recordOrigin"] = new Dictionary<string, int> { ["NONE"] = 0, ["AUTOMATICALLY_RECORDED"] = 1, ["ENTERED_BY_OPERATOR"] = 2, ["EDIT_REQUESTED"] = 3, ["FROM_UNIDENTIFIED_OPERATOR"] = 4 },
            ["locationDescriptionSource"] = new Dictionary<string, int> { ["GENERATE_FROM_LAT_LON"] = 0, ["USER_ENTERED"] = 1 },
        };

        static partial void MapHoursOfService(WebApplication app, Store store)
        {
            var schema = HosGraphQL.Schema(new (string, bool, string[], Func<HosCall, JToken>)[]
            {
                ("searchOperatorDriverLogEntries", false, new[] { "operatorId", "startingOn", "endingOn" }, call =>
                    new JArray(store.Where("hosLogEntries", e => (int)e["operatorId"] == (int)call.Args["operatorId"]
                            && (DateTimeOffset)e["eventOccurredOn"] >= (DateTimeOffset)call.Args["startingOn"] && (DateTimeOffset)e["eventOccurredOn"] <= (DateTimeOffset)call.Args["endingOn"])
                        .OrderBy(e => (DateTimeOffset)e["eventOccurredOn"]))),
                ("upsertDriverLogEntry", true, new[] { "entry" }, call => UpsertHosLogEntry(store, (JObject)call.Args["entry"])),
                ("getDriverLogsPageForAnOperator", false, new[] { "operatorId", "logDateStartingOn", "logDateEndingOn", "pageInfo" }, call =>
                    Page(store.Where("hosDutyDays", d => (int)d["operatorId"] == (int)call.Args["operatorId"]
                        && (DateTimeOffset)d["logDate"] >= ((DateTimeOffset)call.Args["logDateStartingOn"]).UtcDateTime.Date
                        && (DateTimeOffset)d["logDate"] <= (DateTimeOffset)call.Args["logDateEndingOn"]).OrderBy(d => (DateTimeOffset)d["logDate"]), call.Args["pageInfo"])),
                ("updateDriverLog", true, new[] { "driverLogId", "requestModel" }, call =>
                {
                    var day = store.Find("hosDutyDays", d => (int)d["id"] == (int)call.Args["driverLogId"] && (int)d["operatorId"] == call.OperatorId);
                    if (day != null)
                        day["shippingNumber"] = call.Args["requestModel"]?["shippingNumber"];
                    return day;
                }),
                ("currentOperationRuleForOperator", false, new string[0], call =>
                {
                    var op = store.Find("operators", o => (int)o["Id"] == call.OperatorId);
                    return op == null ? null : store.Find("hosRules", r => (int?)r["MobileGroupId"] == (int)op["MobileGroupId"])?["RuleSet"];
                }),
                ("getOperatorById", false, new[] { "operatorId" }, call =>
                {
                    var op = store.Find("operators", o => (int)o["Id"] == (int)call.Args["operatorId"]);
                    return op == null ? null : new JObject { ["id"] = op["Id"], ["operatorName"] = op["Name"], ["operatorImageUrl"] = op["ImageUrl"] };
                }),
                ("getDriverLogRequestsPage", false, new[] { "logStartingOn", "logEndingOn", "pageInfo" }, call =>
                    Page(store.Where("hosEditRequests", r => (int?)r["operator"]?["id"] == call.OperatorId), call.Args["pageInfo"])),
                ("updateDriverLogRequestStatus", true, new[] { "status" }, call => UpdateHosRequest(store, "hosEditRequests", (int)call.Args["status"]["id"], call)),
                ("getUnassignedAssetOperationTimesPage", false, new[] { "occurredOnStartingOn", "occurredOnEndingOn", "assignmentStatuses", "assetIds", "pageInfo" }, call =>
                {
                    var assetIds = call.Args["assetIds"]?.Type == JTokenType.Array ? call.Args["assetIds"].Values<int>().ToList() : null;
                    return Page(store.Where("hosUnassignedTimes", t => (assetIds == null || assetIds.Contains((int)t["asset"]["id"]))
                        && (DateTimeOffset)t["eventStartedOn"] >= (DateTimeOffset)call.Args["occurredOnStartingOn"] && (DateTimeOffset)t["eventStartedOn"] <= (DateTimeOffset)call.Args["occurredOnEndingOn"]), call.Args["pageInfo"]);
                }),
                ("assignOperationTime", true, new[] { "assignOperationTime" }, call =>
                {
                    var ids = call.Args["assignOperationTime"]["operationTimeIds"].Values<int>().ToList();
                    var claimed = store.Where("hosUnassignedTimes", t => ids.Contains((int)t["id"]));
                    foreach (var time in claimed)
                    {
                        time["assignmentStatus"] = 1;
                        time["operatorId"] = call.OperatorId;
                    }
                    return claimed.Count == ids.Count;
                }),
                ("getUnassignedAssetOperationTimeClaimRequestsPage", false, new[] { "logStartedOn", "logEndedOn", "pageInfo" }, call =>
                    Page(store.Where("hosAssignments", a => (int?)a["operator"]?["id"] == call.OperatorId), call.Args["pageInfo"])),
                ("updateOperationTimeAssignmentRequestStatus", true, new[] { "request" }, call => UpdateHosRequest(store, "hosAssignments", (int)call.Args["request"]["requestId"], call)),
                ("addOperatorEdit", true, new[] { "EditRequestId", "driverLogId", "modifiedEntryIds", "deletedEntryIds", "insertedEntryIds", "originalEntryIds" }, call =>
                    store.Add("hosOperatorEdits", new JObject(call.Args.Properties()) { ["id"] = store.NextId(), ["operatorId"] = call.OperatorId })["id"]),
                ("upsertAssetTrip", true, new[] { "assetId", "trailerAssetId", "trailerText", "startingOn", "endingOn", "mobileId", "startingOdometer", "endingOdometer" }, call =>
                {
                    var trip = new JObject(call.Args.Properties()) { ["operatorId"] = call.OperatorId };
                    store.Upsert("hosAssetTrips", t => (string)t["mobileId"] == (string)trip["mobileId"], trip);
                    return new JObject { ["mobileId"] = trip["mobileId"], ["endDateTime"] = trip["endingOn"], ["endingOdometer"] = trip["endingOdometer"] };
                }),
                ("markAirMileExemptionAsExceeded", true, new[] { "exemptionExceeded" }, call =>
                    store.Add("hosAirMileExceeded", new JObject { ["operatorId"] = call.OperatorId, ["exceededOn"] = call.Args["exemptionExceeded"]?["exceededOn"] }) != null),
                ("submitDriverLogs", true, new[] { "startingOn", "endingOn", "submissionType", "eldInstallationId", "latitude", "longitude", "odometer", "engineHours", "motorCarrierId", "comment" }, call =>
                    store.Add("hosSubmissions", new JObject(call.Args.Properties()) { ["operatorId"] = call.OperatorId }) != null),
                ("motorCarriersPage", false, new[] { "pageNumber", "pageSize" }, call =>
                {
                    var op = store.Find("operators", o => (int)o["Id"] == call.OperatorId);
                    return Page(store.Where("hosMotorCarriers", c => (int?)c["MobileGroupId"] == (int?)op?["MobileGroupId"]), call.Args);
                }),
                ("motorCarrier", false, new[] { "motorCarrierId" }, call => store.Find("hosMotorCarriers", c => (int)c["id"] == (int)call.Args["motorCarrierId"])),
            });
            var executer = new DocumentExecuter();
            var serializer = new GraphQLSerializer();

            app.MapPost("/hoursofservice/operator/graphql", async (HttpContext http) =>
            {
                var operatorId = Tokens.OperatorId(http.Request);
                if (operatorId == null)
                    return Results.Unauthorized();
                using var reader = new System.IO.StreamReader(http.Request.Body);
                var request = serializer.Deserialize<GraphQL.Transport.GraphQLRequest>(await reader.ReadToEndAsync());
                var result = await executer.ExecuteAsync(options =>
                {
                    options.Schema = schema;
                    options.Query = request.Query;
                    options.Variables = request.Variables;
                    options.OperationName = request.OperationName;
                    options.UserContext = new Dictionary<string, object> { ["operatorId"] = operatorId.Value };
                });
                return Results.Text(serializer.Serialize(result), "application/json");
            });

            app.MapGet("/hoursofservice/driver-log-exceptions", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var startingOn = DateTimeOffset.Parse(request.Query["StartingOn"].ToString() is { Length: > 0 } s ? s : "0001-01-01");
                return Json(new JArray(store.Where("hosDutyExceptions", e => (int)e["operatorId"] == operatorId && (DateTimeOffset)e["claimedOn"] >= startingOn)));
            });
            app.MapPost("/hoursofservice/driver-log-exceptions", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var exception = await ReadJson(request);
                exception["operatorId"] = operatorId;
                return Json(store.Add("hosDutyExceptions", exception));
            });
            app.MapGet("/core/licenses", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                return operatorId == null ? Results.Unauthorized() : Json(new JArray(store.Where("hosLicenses", l => (int)l["operatorId"] == operatorId)));
            });
            app.MapPost("/core/licenses", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var license = await ReadJson(request);
                license["id"] = store.NextId();
                license["operatorId"] = operatorId;
                if ((bool?)license["isCurrent"] == true)
                    foreach (var other in store.Where("hosLicenses", l => (int)l["operatorId"] == operatorId))
                        other["isCurrent"] = false;
                return Json(store.Add("hosLicenses", license));
            });
            // The office adds an item for the Approvals tab, as the back office would on the web: one JSON item of
            // "edit-requests", "drive-time-assignments" or "unassigned-drive-time", given an id when it has none.
            app.MapPost("/hoursofservice/office/{kind}", async (HttpRequest request, string kind) =>
            {
                var collection = kind switch { "edit-requests" => "hosEditRequests", "drive-time-assignments" => "hosAssignments", "unassigned-drive-time" => "hosUnassignedTimes", _ => null };
                if (collection == null)
                    return Results.NotFound();
                var item = await ReadJson(request);
                item["id"] ??= store.NextId();
                return Json(store.Add(collection, item));
            });
            app.MapGet("/core/driver-license-types", () => Json(new JArray(store.All("hosLicenseTypes"))));
            app.MapGet("/core/states", () => Json(new JArray(store.All("hosStates"))));
        }

        /// <summary>Keeps an uploaded entry (replacing an earlier upload of it) in the shape the app downloads.</summary>
        private static JToken UpsertHosLogEntry(Store store, JObject entry)
        {
            foreach (var (name, values) in HosEnumValues)
                if (entry[name]?.Type == JTokenType.String && values.TryGetValue((string)entry[name], out var number))
                    entry[name] = number;
            entry["operator"] = new JObject { ["id"] = entry["operatorId"] };
            entry["asset"] = entry["assetId"]?.Type == JTokenType.Integer ? new JObject { ["id"] = entry["assetId"] } : null;
            entry["coOperator"] = entry["coOperatorId"]?.Type == JTokenType.Integer ? new JObject { ["id"] = entry["coOperatorId"] } : null;
            entry["ELDInstallationId"] = entry["eLDInstallationId"];
            entry["certifiedDriverLogStart"] = entry["certifiedDutyDayStartedOn"];
            store.Upsert("hosLogEntries", e => (string)e["entryId"] == (string)entry["entryId"], entry);

            var operatorId = (int)entry["operatorId"];
            var day = HosDutyDay(store, operatorId, ((DateTimeOffset)entry["eventOccurredOn"]).UtcDateTime.Date);
            if ((int)entry["eventType"] == 4 && (int)entry["recordStatus"] == 1)
            {
                // A day id of 0 or one the server does not know is as good as none: the day is found by its start.
                var certified = (entry["certifiedDriverLogId"]?.Type == JTokenType.Integer
                    ? store.Find("hosDutyDays", d => (int)d["id"] == (int)entry["certifiedDriverLogId"]) : null)
                    ?? (entry["certifiedDutyDayStartedOn"]?.Type == JTokenType.Date || entry["certifiedDutyDayStartedOn"]?.Type == JTokenType.String
                        ? HosDutyDay(store, operatorId, ((DateTimeOffset)entry["certifiedDutyDayStartedOn"]).UtcDateTime.Date)
                        : day);
                certified["certifiedOn"] = entry["eventOccurredOn"];
            }
            return entry;
        }

        private static JObject HosDutyDay(Store store, int operatorId, DateTime date)
        {
            var logDate = new DateTimeOffset(date, TimeSpan.Zero);
            return store.Find("hosDutyDays", d => (int)d["operatorId"] == operatorId && (DateTimeOffset)d["logDate"] == logDate)
                ?? store.Add("hosDutyDays", new JObject { ["id"] = store.NextId(), ["operatorId"] = operatorId, ["logDate"] = logDate, ["logStartedOn"] = logDate, ["certifiedOn"] = null, ["shippingNumber"] = null });
        }

        /// <summary>Records the step of an office request (received, acknowledged, approved, rejected) the app sends.</summary>
        private static JToken UpdateHosRequest(Store store, string collection, int id, HosCall call)
        {
            var request = store.Find(collection, r => (int)r["id"] == id && (int?)r["operator"]?["id"] == call.OperatorId);
            if (request == null)
                return null;
            var update = call.Args.Properties().First().Value;
            foreach (var step in new[] { "receivedOn", "acknowledgedOn", "approvedOn", "rejectedOn" })
                if (update[step] != null && update[step].Type != JTokenType.Null)
                    request[step] = update[step];
            return new JObject(request.Properties().Where(p => p.Value.Type != JTokenType.Array || p.Name == "affectsLogDates")) { ["operatorId"] = call.OperatorId };
        }

        /// <summary>One page ({collection, pageInfo}) of the documents, by the pageNumber (from 1) and pageSize asked for.</summary>
        private static JObject Page(IEnumerable<JObject> documents, JToken pageInfo)
        {
            var all = documents.ToList();
            var size = Math.Max(1, (int?)pageInfo?["pageSize"] ?? 100);
            var number = Math.Max(1, (int?)pageInfo?["pageNumber"] ?? 1);
            return new JObject
            {
                ["collection"] = new JArray(all.Skip((number - 1) * size).Take(size)),
                ["pageInfo"] = new JObject { ["pageNumber"] = number, ["totalPages"] = (all.Count + size - 1) / size, ["recordCount"] = all.Count }
            };
        }
    }
}
