/*
 * Holds an inspection as the API's JSON describes it and implements IInspection over that shape.
 * JsonProperty attributes map server field names onto the interface's names, e.g. "id" to
 * ServerInspectionId and "createdOn" to InspectedOn. Components are read through a converter that
 * builds a concrete List of DomainComponent behind the interface type. The upload-error fields are
 * ignored by the serializer, so they live only on the device.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
  internal class DomainInspection : IInspection
  {
    /// <summary>
    /// The server's "id" is the server-side inspection ID, kept apart from the local Id.
    /// </summary>
    [JsonProperty("id")] public int ServerInspectionId { get; set; }

    public int Id { get; set; }
    public Guid? MobileInspectionId { get; set; }

    [JsonProperty("formTemplateName")]
    public string FormTemplateName { get; set; }

    [JsonProperty("statusText")]
    public string Status { get; set; }

    [JsonProperty("createdOn")]
    public DateTimeOffset InspectedOn { get; set; }

    [JsonProperty("operatorText")]
    public string InspectedBy { get; set; }

    [JsonProperty("operatorId")]
    public int OperatorId { get; set; }

    [JsonProperty("assetId")]
    public int AssetId { get; set; }

    public Guid? CoreAssetId { get; set; }

    public Guid? HoursOfServiceAssetTripId { get; set; }

    [JsonProperty("assetText")]
    public string AssetText { get; set; }

    [JsonProperty("branchText")]
    public string AssetBranch { get; set; }

    public double? Odometer { get; set; }
    public DateTimeOffset? OdometerReadingAsOf { get; set; }
    public double? EngineHours { get; set; }
    public DateTimeOffset? EngineHoursReadingAsOf { get; set; }

    /// <summary>
    /// A JSON null for this field is skipped during deserialisation, so the int keeps its default
    /// of 0.
    /// </summary>
    [JsonProperty("formTemplateId", NullValueHandling = NullValueHandling.Ignore)]
    public int FormTemplateId { get; set; }

    /// <summary>
    /// A JSON array is deserialised into List&lt;DomainComponent&gt; and exposed through the
    /// interface-typed property.
    /// </summary>
    [JsonConverter(typeof(ConcreteListConverter<IEnumerable<IInspectionComponent>, List<DomainComponent>>))]
    public IEnumerable<IInspectionComponent> Components { get; set; }

    [JsonProperty("inspectionStage")] public string InspectionStage { get; set; }

    /// <summary>
    /// Excluded from JSON in both directions, so this state never reaches or comes from the server.
    /// </summary>
    [JsonIgnore] public bool HasUploadError { get; set; }

    [JsonIgnore] public string UploadError { get; set; }

    [JsonProperty("complianceInspectionType")]
    public DvirInspectionType? InspectionType { get; set; }

    public string TrailerNumber { get; set; }
  }
}
