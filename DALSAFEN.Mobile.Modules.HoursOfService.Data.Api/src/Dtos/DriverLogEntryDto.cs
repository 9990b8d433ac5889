/*
 * One driver log event as it travels in JSON. It carries the event code and type, time, location,
 * odometer readings and engine hours, operator, co-operator, asset and trailer, ELD malfunction
 * and diagnostic flags, record status and origin, and edit metadata. Most properties carry a
 * camelCase JsonProperty name. Several are internal and use small nested internal enums that
 * mirror the API's event type, location source, record status and record origin. Because
 * Newtonsoft includes non-public properties that carry JsonProperty, those internal members are
 * still read and written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEntryDto
    {
        [JsonProperty("eventCode")]
        public int EventCode { get; set; }
        [JsonProperty("annotation")]

        public string Annotation { get; set; }

        /// <summary>
        /// DerivedOdometer is separate from EngineOdometer, which reads the JSON field odometer;
        /// both are nullable floats.
        /// </summary>
        [JsonProperty("derivedOdometer")]
        public float? DerivedOdometer { get; set; }
        [JsonProperty("distanceSinceLastCoordinate")]
        public int DistanceSinceLastCoordinate { get; set; }
        [JsonProperty("editRequestedBy")]
        public int? EditRequestedBy { get; set; }
        [JsonProperty("eventOccurredOn")]
        public DateTimeOffset EventOccurredOn { get; set; }
        [JsonProperty("latitude")]
        public decimal? Latitude { get; set; }
        [JsonProperty("longitude")]
        public decimal? Longitude { get; set; }
        [JsonProperty("locationDescription")]
        public string LocationDescription { get; set; }
        [JsonProperty("motorCarrierId")]
        public int? MotorCarrierId { get; set; }        
        /// <summary>
        /// The entry ID travels as a raw string, and this class never parses it.
        /// </summary>
        [JsonProperty("entryId")]
        internal string EntryIdString { get; set; }
        [JsonProperty("sequenceId")]
        public int SequenceID { get; set; }
        /// <summary>
        /// Trailer is skipped by JSON, so only TrailerName and TrailerId are filled from the
        /// trailer and trailerAssetId fields.
        /// </summary>
        [JsonIgnore]
        
        internal AssetDto Trailer { get; set; }
        [JsonProperty("trailer")]
        public string TrailerName { get; set; }
        [JsonProperty("trailerAssetId")]
        public int? TrailerId { get; set; }
        [JsonProperty("eventType")]
        internal EventTypeDto EventType { get; set; }
        /// <summary>
        /// Values count up from NONE at 0 to DIAGNOSTICS at 7, and the last two members are pinned
        /// at 100 and 101, so inserting a member before DIAGNOSTICS shifts every number after it.
        /// </summary>
        internal enum EventTypeDto
        {
            NONE,
            OPERATOR_DUTY_STATUS_CHANGE,
            INTERMEDIATE_LOG,

            DUTY_EXEMPTION_CHANGE,
            RECORD_CERTIFICATION,
            SESSION_STATUS_CHANGE,
            ENGINE_POWER_STATE,
            DIAGNOSTICS,

            CO_DRIVER_CHANGE = 100,
            LOGGING_EXEMPTION_CHANGE = 101
        }
        [JsonProperty("operator")]
        internal OperatorDto Operator { get; set; }
        [JsonProperty("asset")]
        internal AssetDto Asset { get; set; }
        [JsonProperty("odometer")]
        public float? EngineOdometer { get; set; }
        [JsonProperty("totalEngineHours")]
        public decimal? TotalEngineHours { get; set; }
        [JsonProperty("coOperator")]
        
        internal OperatorDto coOperator { get; set; }
        
        [JsonProperty("locationDescriptionSource")]
        internal LocationSourceDescriptionDto? LocationDescriptionSource { get; set; }
        internal enum LocationSourceDescriptionDto
        {
            GENERATE_FROM_LAT_LON,
            USER_ENTERED
        }

        [JsonProperty("recordStatus")]
        internal RecordStatusDto RecordStatus { get; set; }
        /// <summary>
        /// Numbering starts at ACTIVE = 1, so an unset RecordStatus holds 0, which names no member.
        /// </summary>
        internal enum RecordStatusDto {ACTIVE=1, CHANGED=2, CHANGE_REQUESTED=3, CHANGE_REJECTED=4 }
        [JsonProperty("ELDInstallationId")]
        public string ELDInstallationId { get; set; }
        [JsonProperty("eLDMalfunctionCode")]
        public string ELDMalfunctionCode { get; set; }
        /// <summary>
        /// These two indicator flags are plain bools, so a missing value reads as false.
        /// </summary>
        [JsonProperty("eLDMalfunctionIndicator")]
        public bool ELDMalfunctionIndicator { get; set; }
        [JsonProperty("dataDiagnosticEventCode")]
        public int? DataDiagnosticEventCode { get; set; }
        [JsonProperty("dataDiagnosticEventIndicator")]
        public bool DataDiagnosticEventIndicator { get; set; }
        [JsonProperty("recordOrigin")]
        internal RecordOriginDto RecordOrigin { get; set; }
        /// <summary>
        /// The members run from NONE at 0 to FROM_UNIDENTIFIED_OPERATOR at 4.
        /// </summary>
        internal enum RecordOriginDto { NONE, AUTOMATICALLY_RECORDED,
            ENTERED_BY_OPERATOR,
            EDIT_REQUESTED, 
            FROM_UNIDENTIFIED_OPERATOR}
        internal enum LoggingExemptionDto { NONE, AIR_MILE_150 }
        
        /// <summary>
        /// This stays a raw string, like EntryIdString.
        /// </summary>
        [JsonProperty("originalEntryUniqueId")]
        internal string OriginalEntryUniqueIdStr { get; set; }

        /// <summary>
        /// StringEnumConverter reads and writes ChangeType by member name rather than by number.
        /// </summary>
        [JsonProperty("changeType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DriverLogEditEntryChangeType ChangeType { get; set; }

        /// <summary>
        /// The two certified-log properties have no JsonProperty, so they match JSON by their C#
        /// names.
        /// </summary>
        public DateTimeOffset? CertifiedDriverLogStart { get; set; }

        public int? CertifiedDriverLogId { get; set; }
    }
}
