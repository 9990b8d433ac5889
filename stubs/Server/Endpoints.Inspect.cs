// Stand-in for the backend's inspection endpoints: the mobile group's assets (list sync and one asset), form templates
// (per asset and by id), completed inspections (upload on both endpoints, history, details, the unverified one of an
// asset), checkpoint images (upload and download), unresolved components and verification with a signature. Answers
// come from the store (Seed/inspect.json: inspectAssets, formTemplates) and from what was posted before.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    public static partial class Endpoints
    {
        static partial void MapInspect(WebApplication app, Store store)
        {
            // The assets the device does not know yet (all of them for an empty list) and the known ones that are gone.
            app.MapPost("/inspect/in-the-field/assets/confirm-asset-list", async (HttpRequest request) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var known = (await ReadJsonToken(request) as JArray)?.Values<int>().ToList() ?? new List<int>();
                var assets = GroupAssets(store, request);
                var ids = assets.Select(a => (int)a["Id"]).ToList();
                return Json(new JObject
                {
                    ["removedAssets"] = new JArray(known.Where(id => !ids.Contains(id))),
                    ["newAssets"] = new JArray(assets.Where(a => !known.Contains((int)a["Id"])).Select(AssetJson))
                });
            });

            app.MapGet("/inspect/in-the-field/assets/{assetId:int}", (HttpRequest request, int assetId) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var asset = GroupAssets(store, request).FirstOrDefault(a => (int)a["Id"] == assetId);
                return asset == null ? Results.NotFound() : Json(AssetJson(asset));
            });

            app.MapGet("/inspect/assets/{assetId:int}/form-templates/dictionary", (HttpRequest request, int assetId) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var templates = store.Where("formTemplates", t => t["assetIds"]?.Values<int>().Contains(assetId) == true);
                return Json(new JArray(templates.Select(t => new JObject
                {
                    ["id"] = t["id"],
                    ["name"] = t["name"],
                    ["description"] = t["description"],
                    ["isComplianceTemplate"] = t["isComplianceTemplate"],
                    ["shouldBlockInspectionsForOngoingIssues"] = t["shouldBlockInspectionsForOngoingIssues"],
                    ["numberOfComponents"] = (t["components"] as JArray)?.Count ?? 0
                })));
            });

            app.MapGet("/inspect/form-templates/{id:int}", (HttpRequest request, int id) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var template = store.Find("formTemplates", t => (int)t["id"] == id);
                if (template == null)
                    return Results.NotFound();
                var json = (JObject)template.DeepClone();
                json.Remove("assetIds");
                json["numberOfComponents"] = (template["components"] as JArray)?.Count ?? 0;
                return Json(json);
            });

            Delegate postInspection = async (HttpRequest request) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var body = await ReadJson(request);
                if (body["Components"] is not JArray components || (int?)body["FormTemplateId"] == null)
                    return Results.BadRequest();
                // A repeated upload of the same mobile inspection gets the id it got the first time.
                var mobileId = (string)body["MobileInspectionId"];
                var existing = mobileId == null ? null : store.Find("inspections", i => (string)i["MobileInspectionId"] == mobileId);
                if (existing != null)
                    return Json((int)existing["Id"]);
                var template = store.Find("formTemplates", t => (int)t["id"] == (int)body["FormTemplateId"]);
                body["Id"] = store.NextId();
                body["ReceivedFromOperatorId"] = operatorId;
                foreach (JObject component in components)
                {
                    component["Id"] = store.NextId();
                    component["IconUrl"] = template?["components"]?.FirstOrDefault(c => (int)c["id"] == ((int?)component["componentId"] ?? 0))?["iconUrl"];
                    foreach (JObject checkpoint in (JArray)component["Checkpoints"] ?? new JArray())
                        checkpoint["Id"] = store.NextId();
                }
                store.Add("inspections", body);
                return Json((int)body["Id"]);
            };
            app.MapPost("/inspect/completed-inspections", postInspection);
            app.MapPost("/inspect/in-the-field/completed-inspections", postInspection);

            app.MapGet("/inspect/inspections", (HttpRequest request) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                int? assetId = int.TryParse(request.Query["assetId"], out var a) ? a : null;
                DateTimeOffset? startingOn = DateTimeOffset.TryParse(request.Query["StartingOn"], out var s) ? s : null;
                var inspections = store.Where("inspections", i => (assetId == null || (int)i["AssetId"] == assetId)
                        && (startingOn == null || (DateTimeOffset)i["CreatedOn"] >= startingOn))
                    .OrderByDescending(i => (DateTimeOffset)i["CreatedOn"]).Select(InspectionJson).ToList();
                return Json(new JObject
                {
                    ["collection"] = new JArray(inspections),
                    ["pageSize"] = int.TryParse(request.Query["PageSize"], out var size) ? size : inspections.Count,
                    ["pageNumber"] = 1,
                    ["recordCount"] = inspections.Count,
                    ["totalPages"] = 1
                });
            });

            app.MapGet("/inspect/inspections/{id:int}", (HttpRequest request, int id) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var inspection = store.Find("inspections", i => (int)i["Id"] == id);
                return inspection == null ? Results.NotFound() : Json(InspectionJson(inspection));
            });

            // The newest failed inspection of the asset on that template that nobody has signed off yet.
            app.MapGet("/inspect/assets/{assetId:int}/inspections/unverified", (HttpRequest request, int assetId) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                int.TryParse(request.Query["formTemplateId"], out var templateId);
                var inspection = store.Where("inspections", i => (int)i["AssetId"] == assetId && (int)i["FormTemplateId"] == templateId
                        && (int)i["StatusId"] == 2 && i["VerifiedOn"] == null)
                    .OrderByDescending(i => (DateTimeOffset)i["CreatedOn"]).FirstOrDefault();
                return inspection == null ? Results.NotFound() : Json(InspectionJson(inspection));
            });

            app.MapPost("/inspect/inspections/{id:int}/components/{componentId:int}/uploads/{fileName}", async (HttpRequest request, int id, int componentId, string fileName) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var inspection = store.Find("inspections", i => (int)i["Id"] == id);
                if (inspection?["Components"]?.Any(c => (int)c["Id"] == componentId) != true)
                    return Results.NotFound();
                using var bytes = new MemoryStream();
                await request.Body.CopyToAsync(bytes);
                var path = ImagePath(id, componentId, fileName);
                var imageId = store.NextId();
                store.Upsert("inspectImages", i => (string)i["Path"] == path, new JObject
                {
                    ["Id"] = imageId,
                    ["Path"] = path,
                    ["ContentType"] = request.ContentType ?? "application/octet-stream",
                    ["Bytes"] = bytes.ToArray()
                });
                return Json(imageId);
            });

            // The components the driver still reports failed; the other failed ones count as resolved.
            app.MapPost("/inspect/inspections/{id:int}/unresolved-components", async (HttpRequest request, int id) =>
            {
                if (Tokens.OperatorId(request) == null)
                    return Results.Unauthorized();
                var inspection = store.Find("inspections", i => (int)i["Id"] == id);
                if (inspection == null)
                    return Results.NotFound();
                var unresolved = (await ReadJsonToken(request) as JArray)?.Values<int>().ToList() ?? new List<int>();
                foreach (var component in inspection["Components"].Where(IsFailed))
                    component["IsResolved"] = !unresolved.Contains((int)component["Id"]);
                return Results.Ok();
            });

            app.MapPost("/inspect/inspections/{id:int}/verify", async (HttpRequest request, int id) =>
            {
                var operatorId = Tokens.OperatorId(request);
                if (operatorId == null)
                    return Results.Unauthorized();
                var inspection = store.Find("inspections", i => (int)i["Id"] == id);
                if (inspection == null)
                    return Results.NotFound();
                var body = await ReadJson(request);
                var path = ImagePath(id, 0, $"signature-{store.NextId()}.png");
                store.Add("inspectImages", new JObject
                {
                    ["Id"] = store.NextId(),
                    ["Path"] = path,
                    ["ContentType"] = (string)body["MimeType"],
                    ["Bytes"] = Convert.FromBase64String((string)body["SignatureImageBase64"] ?? "")
                });
                inspection["VerifiedOn"] = DateTimeOffset.UtcNow;
                inspection["VerifiedByOperatorId"] = operatorId;
                inspection["VerifySignatureUrl"] = path;
                return Results.Ok();
            });

            app.MapGet("/inspect/images/{**path}", (string path) =>
            {
                var image = store.Find("inspectImages", i => (string)i["Path"] == "/inspect/images/" + path);
                return image == null ? Results.NotFound() : Results.Bytes((byte[])image["Bytes"], (string)image["ContentType"]);
            });
        }

        private static IReadOnlyList<JObject> GroupAssets(Store store, HttpRequest request)
        {
            var groupId = Tokens.MobileGroupId(request);
            return store.Where("inspectAssets", a => (int?)a["MobileGroupId"] == groupId);
        }

        private static JObject AssetJson(JObject asset) => new JObject
        {
            ["id"] = asset["Id"],
            ["coreAssetId"] = (string)asset["CoreAssetId"] ?? Guid.Empty.ToString(),
            ["name"] = asset["Name"],
            ["description"] = asset["Description"],
            ["imageUrl"] = asset["ImageUrl"],
            ["branchText"] = asset["BranchText"],
            ["vin"] = asset["VIN"],
            ["plate"] = asset["Plate"],
            ["odometer"] = asset["Odometer"],
            ["engineHours"] = asset["EngineHours"],
            ["serialNumber"] = asset["SerialNumber"]
        };

        private static string ImagePath(int inspectionId, int componentId, string fileName)
            => $"/inspect/images/{inspectionId}/{componentId}/{fileName}";

        private static bool IsFailed(JToken component) => component["Checkpoints"]?.Any(c => (bool?)c["IsFailure"] == true) == true;

        /// <summary>A stored inspection as the app reads it back; image checkpoints carry the image's relative address.</summary>
        private static JObject InspectionJson(JObject inspection)
        {
            var id = (int)inspection["Id"];
            var failed = inspection["Components"].Where(IsFailed).ToList();
            var stage = failed.Count == 0 ? null
                : inspection["VerifiedOn"] != null ? "Verified"
                : failed.Any(c => (bool?)c["IsResolved"] != true) ? "Pending Resolution"
                : "Pending Verification";
            return new JObject
            {
                ["id"] = id,
                ["mobileInspectionId"] = inspection["MobileInspectionId"],
                ["formTemplateName"] = inspection["FormTemplateName"],
                ["statusText"] = (int)inspection["StatusId"] == 2 ? "Failed" : "Passed",
                ["createdOn"] = inspection["CreatedOn"],
                ["operatorText"] = inspection["OperatorText"],
                ["operatorId"] = inspection["OperatorId"],
                ["assetId"] = inspection["AssetId"],
                ["assetText"] = inspection["AssetText"],
                ["branchText"] = inspection["BranchText"],
                ["formTemplateId"] = inspection["FormTemplateId"],
                ["inspectionStage"] = stage,
                ["coreAssetId"] = inspection["CoreAssetId"],
                ["hoursOfServiceAssetTripId"] = inspection["HoursOfServiceAssetTripId"],
                ["complianceInspectionType"] = inspection["ComplianceInspectionType"],
                ["trailerNumber"] = inspection["TrailerNumber"],
                ["odometer"] = inspection["Odometer"],
                ["odometerReadingAsOf"] = inspection["OdometerReadingAsOf"],
                ["engineHours"] = inspection["EngineHours"],
                ["engineHoursReadingAsOf"] = inspection["EngineHoursReadingAsOf"],
                ["components"] = new JArray(inspection["Components"].Select(component => new JObject
                {
                    ["id"] = component["Id"],
                    ["externalGuid"] = component["ExternalGuid"],
                    ["name"] = component["Name"],
                    ["iconId"] = component["IconId"],
                    ["iconUrl"] = component["IconUrl"],
                    ["isFailed"] = IsFailed(component) && (bool?)component["IsResolved"] != true,
                    ["sortOrder"] = component["SortOrder"],
                    ["mechanicSignatureUrl"] = null,
                    ["formTemplateComponentId"] = component["componentId"],
                    ["issueWithActivity"] = null,
                    ["checkpoints"] = new JArray(component["Checkpoints"].Select(checkpoint => new JObject
                    {
                        ["id"] = checkpoint["Id"],
                        ["externalGuid"] = checkpoint["ExternalGuid"],
                        ["parentExternalGuid"] = checkpoint["ParentExternalGuid"],
                        ["prompt"] = checkpoint["Prompt"],
                        ["value"] = ((int)checkpoint["TypeId"] == 2 || (int)checkpoint["TypeId"] == 6) && (string)checkpoint["Value"] != null
                            ? ImagePath(id, (int)component["Id"], (string)checkpoint["Value"]) : checkpoint["Value"],
                        ["typeId"] = checkpoint["TypeId"],
                        ["isFailed"] = checkpoint["IsFailure"],
                        ["sortOrder"] = checkpoint["SortOrder"],
                        ["isRequired"] = checkpoint["IsRequired"],
                        ["formTemplateComponentCheckpointId"] = checkpoint["checkpointId"],
                        ["shouldAlertOnFailure"] = checkpoint["ShouldAlertOnFailure"],
                        ["isCritical"] = checkpoint["IsCritical"],
                        ["statusText"] = (bool?)checkpoint["IsFailure"] == true ? "Failed" : "Passed",
                        ["issueWithActivity"] = null
                    }))
                }))
            };
        }

        private static async Task<JToken> ReadJsonToken(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }
    }
}
