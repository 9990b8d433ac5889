// Stand-in for the backend's locate service: device provisioning (a short enrollment code per device), the pairing status
// of a device, pairing a code with an asset (what the fleet manager does on the web), push-token enrollment and the MQTT
// delivery statistics; beside the web host it runs the MQTT broker the app publishes positions to (MqttBroker).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        private const string ShortCodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private static readonly ConcurrentDictionary<ServerHost, MqttBroker> Brokers = new ConcurrentDictionary<ServerHost, MqttBroker>();

        static partial void MapLocate(WebApplication app, Store store)
        {
            // Answers the code as plain text. A device keeps its code: provisioning it again answers the code it already has.
            app.MapPost("/field/device-provisioning", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var body = await ReadJson(request);
                var deviceId = (string)body["deviceId"];
                if (string.IsNullOrEmpty(deviceId))
                    return Results.BadRequest();
                var enrollment = store.Find("deviceEnrollments", e => (string)e["DeviceId"] == deviceId)
                    ?? store.Add("deviceEnrollments", new JObject
                    {
                        ["DeviceId"] = deviceId,
                        ["Platform"] = body["platform"],
                        ["OperatorId"] = body["clientAppUserId"] ?? operatorId,
                        ["MobileGroupId"] = body["mobileAppGroupId"] ?? Tokens.MobileGroupId(request),
                        ["ShortCode"] = NewShortCode(store),
                        ["AssetId"] = null,
                        ["ProvisionedOn"] = DateTime.UtcNow
                    });
                return Results.Text((string)enrollment["ShortCode"], "text/plain");
            });

            // Paired (200) once the device's code is linked to an asset, otherwise 404.
            app.MapGet("/field/device-enrollments/status-by-device-id/{deviceId}", (HttpRequest request, string deviceId) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var enrollment = store.Find("deviceEnrollments", e => (string)e["DeviceId"] == deviceId && e["AssetId"]?.Type == JTokenType.Integer);
                return enrollment == null ? Results.NotFound() : Json(new JObject { ["DeviceId"] = deviceId, ["AssetId"] = enrollment["AssetId"] });
            });

            // The fleet manager pairs a device by its code with an asset: {shortCode, assetId}; assetId null unpairs it.
            app.MapPost("/field/device-enrollments", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                var enrollment = store.Find("deviceEnrollments", e => (string)e["ShortCode"] == (string)body["shortCode"]);
                var assetId = (int?)body["assetId"];
                if (enrollment == null || (assetId != null && store.Find("inspectAssets", a => (int)a["Id"] == assetId) == null))
                    return Results.NotFound();
                var paired = (JObject)enrollment.DeepClone();
                paired["AssetId"] = assetId;
                store.Upsert("deviceEnrollments", e => (string)e["ShortCode"] == (string)paired["ShortCode"], paired);
                return Results.Ok();
            });

            app.MapPost("/field/push-notifications/enroll", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var body = await ReadJson(request);
                var deviceId = (string)body["DeviceId"];
                if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty((string)body["Token"]))
                    return Results.BadRequest();
                store.Upsert("pushRegistrations", r => (string)r["DeviceId"] == deviceId,
                    new JObject { ["DeviceId"] = deviceId, ["Token"] = body["Token"], ["OperatorId"] = operatorId, ["EnrolledOn"] = DateTime.UtcNow });
                return Results.Ok();
            });

            app.MapPost("/core/mqtt-stats", async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var summary = await ReadJson(request);
                summary["OperatorId"] = operatorId;
                summary["ReceivedOn"] = DateTime.UtcNow;
                store.Add("mqttStats", summary);
                return Results.Ok();
            });
        }

        static partial void StartLocateServices(ServerHost host, int instance, ref Task started)
        {
            started = StartBrokerAsync(started, host, instance);
        }

        static partial void StopLocateServices(ServerHost host, ref Task stopped)
        {
            if (Brokers.TryRemove(host, out var broker))
                stopped = Task.WhenAll(stopped, broker.StopAsync());
        }

        private static async Task StartBrokerAsync(Task before, ServerHost host, int instance)
        {
            await before;
            Brokers[host] = await MqttBroker.StartAsync(host.Store, instance);
        }

        /// <summary>Six letters and digits (no look-alikes such as 0/O, 1/I), unique among the devices' codes.</summary>
        private static string NewShortCode(Store store)
        {
            var random = new Random();
            string code;
            do
                code = new string(Enumerable.Range(0, 6).Select(_ => ShortCodeLetters[random.Next(ShortCodeLetters.Length)]).ToArray());
            while (store.Find("deviceEnrollments", e => (string)e["ShortCode"] == code) != null);
            return code;
        }
    }
}
