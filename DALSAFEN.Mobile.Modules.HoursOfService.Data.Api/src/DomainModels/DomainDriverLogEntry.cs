using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels
{
    /// <summary>
    /// Serves as a plain entry, as an edit entry, and as an entry with co-operator details, so the
    /// change type and co-operator fields are left empty when they do not apply.
    /// </summary>
    class DomainDriverLogEntry : IDriverLogEntry, IDriverLogEditEntry, IHasCoOperatorInfo
    {
        public Guid EntryId { get; set; }

        public int SequenceId { get; set; }

        /// <summary>
        /// Current status of the event. Editable events have statuses of active, inactive, or maintained.
        /// </summary>
        public HosRecordStatus RecordStatus { get; set; }

        /// <summary>
        /// Indicates whether the event was recorded automatically or manually (via an edit).
        /// </summary>
        public HosRecordOrigin RecordOrigin { get; set; }

        /// <summary>
        /// Indicates the carrier the log entry was attributed to.
        /// </summary>
        public int? MotorCarrierId { get; set; }

        /// <summary>
        /// Indicates the truck or mobile device assetId reporting the data.
        /// </summary>
        public int? AssetId { get; set; }

        /// <summary>
        /// Indicates the asset name for the truck or mobile device.
        /// </summary>
        public string AssetName { get; set; }

        /// <summary>
        /// This gets/sets the trailer id associated with the log entry.
        /// </summary>
        public int? TrailerId { get; set; }

        /// <summary>
        /// Set alongside TrailerId; nothing here keeps the two in step.
        /// </summary>
        public string TrailerName { get; set; }

        /// <summary>
        /// Indicates the last known odometer reading from the engine.
        /// </summary>
        public decimal? EngineOdometer { get; set; }

        /// <summary>
        /// Indicates odometer value calculated by the ELD, based on speed and elapsed time estimates between ignition events.
        /// </summary>
        public decimal? DerivedOdometer { get; set; }

        /// <summary>
        /// Indicates the time driven, given in hours.
        /// </summary>
        public decimal? TotalEngineHours { get; set; }

        /// <summary>
        /// Gets/sets the longitude coordinate for the log entry.
        /// </summary>
        public decimal? Longitude { get; set; }

        /// <summary>
        /// Gets/sets the latitude coordinate for the log entry.
        /// </summary>
        public decimal? Latitude { get; set; }

        /// <summary>
        /// Gets/sets the location description for the log entry.
        /// </summary>
        public string LocationDescription { get; set; }

        /// <summary>
        /// Gets/sets the source of the location description for the log entry.
        /// </summary>
        public HosLocationDescriptionSource? LocationDescriptionSource { get; set; }

        /// <summary>
        /// Indicates the distance in meters between the date of log entry, and the end of the log entry.
        /// </summary>
        public int DistanceSinceLastCoordinate { get; set; }

        /// <summary>
        /// Indicates whether a malfunction has been detected.
        /// </summary>
        public bool ELDMalfunctionIndicator { get; set; }

        /// <summary>
        /// Indicates a specific type of malfunction that has occurred.
        /// </summary>
        public string ELDMalfunctionCode { get; set; }

        /// <summary>
        /// Indicates whether a data diagnostic event has been detected.
        /// </summary>
        public bool DataDiagnosticEventIndicator { get; set; }

        /// <summary>
        /// Indicates a specific data diagnostic event that has been recorded.
        /// </summary>
        public string DataDiagnosticEventCode { get; set; }

        /// <summary>
        /// This gets/sets the customer supplied interpretation for the event, driving conditions, or intended extent of record.
        /// </summary>
        public string Annotation { get; set; }

        /// <summary>
        /// Indicates the driverId of the driver requesting the event editing.
        /// </summary>
        public int? EditRequestedBy { get; set; }

        /// <summary>
        /// Required, whereas CoOperatorId and CoOperatorName stay null when there is no co-driver.
        /// </summary>
        public int OperatorId { get; set; }

        public int? CoOperatorId { get; set; }

        public string CoOperatorName { get; set; }

        /// <summary>
        /// EventType and EventCode together identify the event; a code means nothing without its
        /// type.
        /// </summary>
        public HosEventType EventType { get; set; }

        public int EventCode { get; set; }

        /// <summary>
        /// Indicates the date and time of the event, stored in UTC.  Called to be the timestamp of the event in the driver's Home Terminal Time Zone.
        /// </summary>
        public DateTimeOffset EventOccurredOn { get; set; }

        /// <summary>
        /// Set on an edited entry to point at the entry it replaces; null for an original
        /// recording.
        /// </summary>
        public Guid? OriginalEntryUniqueId { get; set; }

        public string ELDInstallationId { get; set; }

        /// <summary>
        /// Says whether this entry was added, modified or deleted within an edit group.
        /// </summary>
        public DriverLogEditEntryChangeType ChangeType { get; set; }

        /// <summary>
        /// The JSON name certifiedDriverLogStart differs from both the property name and the
        /// certifiedDutyDayStartedOn name that UpsertDriverLogEntryDto uses.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("certifiedDriverLogStart")]
        public DateTimeOffset? CertifiedDriverLogStart { get; set; }

        public int? CertifiedDriverLogId { get; set; }
    }
}
