// Stand-in for the backend's in-the-field, sign-in and core endpoints: health check, version check and installation
// information, company lookup by PIN, operator sessions (begin / end / refresh), privacy-policy acceptances, MQTT
// credentials, and the sign-in service's token endpoint (e-mail login). Answers come from the store (Seed/inthefield.json:
// mobileGroups, operators, appVersions, privacyPolicy) and from what was posted before.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        private const string ActiveSessionMessage = "[\"Operator has active session\"]";

        static partial void MapInTheField(WebApplication app, Store store)
        {
            app.MapGet("/hc", () => Results.Ok("Healthy"));

            app.MapPost("/check-version", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                var product = (string)body["Product"];
                var version = ParseVersion((string)body["VersionNumber"]);
                // The rule with the highest minimum version at or below the app's version decides.
                var rule = store.Where("appVersions", v => (string)v["Product"] == product && ParseVersion((string)v["MinimumVersion"]) <= version)
                    .OrderByDescending(v => ParseVersion((string)v["MinimumVersion"])).FirstOrDefault();
                if (rule == null)
                    return Results.NotFound();
                return Json(new JObject { ["Level"] = rule["Level"], ["Name"] = rule["Name"], ["Description"] = rule["Description"] });
            });

            app.MapPost("/check-version/installation-information", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                body["ReceivedOn"] = DateTime.UtcNow;
                store.Upsert("installations", i => (string)i["DeviceId"] == (string)body["DeviceId"] && (string)i["ProductName"] == (string)body["ProductName"], body);
                return Results.Ok();
            });

            app.MapPost("/in-the-field/mobile-groups/search-by-pin", async (HttpRequest request) =>
            {
                var pin = (string)(await ReadJson(request))["pin"];
                var group = store.Find("mobileGroups", g => (string)g["PIN"] == pin);
                if (group == null)
                    return Results.NotFound();
                return Json(new JObject { ["Id"] = group["Id"], ["Name"] = group["Name"], ["PIN"] = group["PIN"] });
            });

            app.MapPost("/in-the-field/begin-session", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                var op = store.Find("operators", o => (int)o["MobileGroupId"] == ((int?)body["mobileGroupId"] ?? 0) && (string)o["PIN"] == (string)body["pin"]);
                if (op == null)
                    return Results.Text("[\"Invalid PIN\"]", "application/json", statusCode: 401);
                var operatorId = (int)op["Id"];
                var open = store.Find("sessions", s => (int)s["OperatorId"] == operatorId);
                if (open != null)
                {
                    // Only a session on another device is refused; the device that holds it begins it again.
                    if ((bool?)body["shouldEndPreviousSession"] != true && (string)open["DeviceId"] != (string)body["deviceId"])
                        return Results.Text(ActiveSessionMessage, "application/json", statusCode: 401);
                    store.Remove("sessions", s => (int)s["OperatorId"] == operatorId);
                }
                store.Add("sessions", new JObject
                {
                    ["Id"] = store.NextId(),
                    ["OperatorId"] = operatorId,
                    ["MobileGroupId"] = op["MobileGroupId"],
                    ["DeviceId"] = body["deviceId"],
                    ["ApplicationVersion"] = body["applicationVersion"],
                    ["StartedOn"] = DateTime.UtcNow
                });
                return Results.Text(Tokens.Issue(op), "text/plain");
            });

            app.MapPost("/in-the-field/end-session", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                store.Remove("sessions", s => (int)s["OperatorId"] == operatorId);
                return Results.Ok();
            });

            app.MapPost("/in-the-field/refresh", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                var op = operatorId == null ? null : store.Find("operators", o => (int)o["Id"] == operatorId);
                // Only a token of a session still open is renewed.
                if (op == null || store.Find("sessions", s => (int)s["OperatorId"] == operatorId) == null)
                    return Results.Unauthorized();
                return Results.Text(Tokens.Issue(op), "text/plain");
            });

            app.MapPost("/in-the-field/exceptions", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                using var reader = new System.IO.StreamReader(request.Body);
                store.Add("exceptions", new JObject { ["OperatorId"] = operatorId, ["ReceivedOn"] = DateTime.UtcNow, ["Json"] = await reader.ReadToEndAsync() });
                return Results.Ok();
            });

            app.MapGet("/field/privacy-policy-acceptances", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var acceptance = store.Find("privacyPolicyAcceptances", a => (int)a["OperatorId"] == operatorId);
                return Json(new JObject
                {
                    ["PolicyAcceptedOn"] = acceptance?["PolicyAcceptedOn"] ?? default(DateTime),
                    ["PrivacyPolicyURL"] = $"{request.Scheme}://{request.Host}{store.All("privacyPolicy").FirstOrDefault()?["Path"]}"
                });
            });

            app.MapPost("/field/privacy-policy-acceptances", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                store.Upsert("privacyPolicyAcceptances", a => (int)a["OperatorId"] == operatorId,
                    new JObject { ["OperatorId"] = operatorId, ["PolicyAcceptedOn"] = DateTime.UtcNow });
                return Results.Ok();
            });

            app.MapGet("/core/mqtt-credentials", (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                // One broker login per operator, kept so the broker can check it.
                var credentials = store.Find("mqttCredentials", c => (int)c["OperatorId"] == operatorId)
                    ?? store.Add("mqttCredentials", new JObject { ["OperatorId"] = operatorId, ["Username"] = $"operator-{operatorId}", ["Password"] = Guid.NewGuid().ToString("N") });
                return Json(new JObject { ["Username"] = credentials["Username"], ["Password"] = credentials["Password"] });
            });

            // The sign-in service (e-mail login): password grant from the login page, refresh_token grant for silent login.
            app.MapPost("/oauth/token", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                JObject op;
                switch ((string)body["grant_type"])
                {
                    case "password":
                        op = store.Find("operators", o => string.Equals((string)o["Email"], (string)body["username"], StringComparison.OrdinalIgnoreCase) && (string)o["Password"] == (string)body["password"]);
                        if (op == null)
                            return Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "Wrong email or password." }, 403);
                        break;
                    case "refresh_token":
                        var refresh = store.Find("refreshTokens", r => (string)r["Token"] == (string)body["refresh_token"]);
                        op = refresh == null ? null : store.Find("operators", o => (int)o["Id"] == (int)refresh["OperatorId"]);
                        if (op == null)
                            return Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "Unknown or revoked refresh token." }, 403);
                        break;
                    default:
                        return Json(new JObject { ["error"] = "unsupported_grant_type" }, 400);
                }
                var scope = (string)body["scope"] ?? "openid profile email offline_access login:driver";
                if (!scope.Split(' ').Contains("login:driver") || op["Scopes"]?.Any() != true)
                    return Json(new JObject { ["error"] = "unauthorized", ["error_description"] = "The user may not use this application." }, 403);
                var lifetime = TimeSpan.FromHours(1);
                var response = new JObject
                {
                    ["access_token"] = Tokens.Issue(op, scope, lifetime),
                    ["scope"] = scope,
                    ["expires_in"] = (int)lifetime.TotalSeconds,
                    ["token_type"] = "Bearer"
                };
                if ((string)body["grant_type"] == "password" && scope.Split(' ').Contains("offline_access"))
                {
                    var token = Guid.NewGuid().ToString("N");
                    store.Add("refreshTokens", new JObject { ["Token"] = token, ["OperatorId"] = op["Id"], ["ClientId"] = body["client_id"] });
                    response["refresh_token"] = token;
                }
                return Json(response);
            });

            app.MapGet("/v2/logout", () => Results.Ok());

            foreach (var policy in store.All("privacyPolicy"))
                app.MapGet((string)policy["Path"], () => Results.Content((string)policy["Html"], "text/html"));
        }

        private static async Task<JObject> ReadJson(HttpRequest request)
        {
            using var reader = new System.IO.StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static IResult Json(JToken json, int statusCode = 200)
            => Results.Text(json.ToString(Newtonsoft.Json.Formatting.None), "application/json", statusCode: statusCode);

        /// <summary>The leading dotted number of a version text ("1.2.0 (34)" gives 1.2.0); unreadable gives 0.0.</summary>
        private static Version ParseVersion(string text)
        {
            var digits = new string((text ?? "").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
            if (!digits.Contains('.'))
                digits += ".0";
            return Version.TryParse(digits, out var version) ? version : new Version(0, 0);
        }
    }
}
