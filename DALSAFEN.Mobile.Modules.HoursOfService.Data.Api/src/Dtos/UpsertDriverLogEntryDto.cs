/*
 * Carries a driver log entry as a JSON body, with every property given an explicit camelCase name
 * through Newtonsoft.Json. Several wire names differ from the property names, and a few types
 * differ from DomainDriverLogEntry's, so mapping between the two needs care.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    public class UpsertDriverLogEntryDto
    {
        [JsonProperty("entryId")]
        public Guid EntryId { get; set; }

        [JsonProperty("eventOccurredOn")]
        public DateTimeOffset EventOccurredOn { get; set; }

        [JsonProperty("operatorId")]
        public int OperatorId { get; set; }

        [JsonProperty("sequenceId")]
        public int SequenceId { get; set; }

        [JsonProperty("recordStatus")]
        public HosRecordStatus RecordStatus { get; set; }

        [JsonProperty("recordOrigin")]
        public HosRecordOrigin RecordOrigin { get; set; }

        [JsonProperty("eventType")]
        public HosEventType EventType { get; set; }

        [JsonProperty("eventCode")]
        public int EventCode { get; set; }

        [JsonProperty("assetId")]
        public int? AssetId { get; set; }

        /// <summary>
        /// Sent as trailerAssetId, not trailerId.
        /// </summary>
        [JsonProperty("trailerAssetId")]
        public int? TrailerId { get; set; }

        /// <summary>
        /// Sent as trailer, not trailerName.
        /// </summary>
        [JsonProperty("trailer")]
        public string TrailerName { get; set; }

        [JsonProperty("motorCarrierId")]
        public int? MotorCarrierId { get; set; }

        /// <summary>
        /// A single odometer field sent as odometer; DomainDriverLogEntry calls its counterpart
        /// EngineOdometer.
        /// </summary>
        [JsonProperty("odometer")]
        public decimal? Odometer { get; set; }

        [JsonProperty("derivedOdometer")]
        public decimal? DerivedOdometer { get; set; }

        [JsonProperty("totalEngineHours")]
        public decimal? TotalEngineHours { get; set; }

        /// <summary>
        /// Not nullable, so a missing coordinate goes out as 0 rather than null; the same holds for
        /// Longitude.
        /// </summary>
        [JsonProperty("latitude")]
        public decimal Latitude { get; set; }

        [JsonProperty("longitude")]
        public decimal Longitude { get; set; }

        [JsonProperty("distanceSinceLastCoordinate")]
        public int DistanceSinceLastCoordinate { get; set; }

        /// <summary>
        /// Not nullable here, unlike in DomainDriverLogEntry, so an unset source is sent as the
        /// enum's default value.
        /// </summary>
        [JsonProperty("locationDescriptionSource")]
        public HosLocationDescriptionSource LocationDescriptionSource { get; set; }

        [JsonProperty("locationDescription")]
        public string LocationDescription { get; set; }

        [JsonProperty("annotation")]
        public string Annotation { get; set; }

        [JsonProperty("eLDMalfunctionIndicator")]
        public bool ELDMalfunctionIndicator { get; set; }

        /// <summary>
        /// Holds at most one character, whereas DomainDriverLogEntry keeps this code as a string.
        /// </summary>
        [JsonProperty("eLDMalfunctionCode")]
        public char? ELDMalfunctionCode { get; set; }

        [JsonProperty("dataDiagnosticEventIndicator")]
        public bool DataDiagnosticEventIndicator { get; set; }

        /// <summary>
        /// An integer here, whereas DomainDriverLogEntry keeps this code as a string.
        /// </summary>
        [JsonProperty("dataDiagnosticEventCode")]
        public int? DataDiagnosticEventCode { get; set; }

        [JsonProperty("coOperatorId")]
        public int? CoOperatorId { get; set; }

        [JsonProperty("eLDInstallationId")]
        public string ELDInstallationId { get; set; }

        [JsonProperty("editRequestedBy")]
        public int? EditRequestedBy { get; set; }

        [JsonProperty("originalEntryUniqueId")]
        public Guid? OriginalEntryUniqueId { get; set; }

        /// <summary>
        /// Sent as certifiedDutyDayStartedOn, while DomainDriverLogEntry reads this kind of value
        /// from certifiedDriverLogStart.
        /// </summary>
        [JsonProperty("certifiedDutyDayStartedOn")]
        public DateTimeOffset? CertifiedDutyDayStartedOn { get; set; }

        [JsonProperty("certifiedDriverLogId")]
        public int? CertifiedDriverLogId { get; set; }

        /// <summary>
        /// Sent under the name eventDataCheckValue; as a byte it can only hold values from 0 to
        /// 255.
        /// </summary>
        [JsonProperty("eventDataCheckValue")]
        public byte Checksum { get; set; }
    }
}
