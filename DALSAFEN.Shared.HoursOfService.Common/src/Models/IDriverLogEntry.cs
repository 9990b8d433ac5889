using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a driver log entry event that has been persisted in the database as an official log record.
    /// </summary>
    public interface IDriverLogEntry : IStatusEvent
    {
        /// <summary>
        /// Gets or sets the log entry unique ID.
        /// </summary>
        Guid EntryId { get; set; }

        /// <summary>
        /// Gets or sets the log order ID. This represents the "record number" for this log entry.
        /// </summary>
        int SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the record status. <see cref="HosRecordStatus"/>
        /// </summary>
        HosRecordStatus RecordStatus { get; set; }

        /// <summary>
        /// Gets or sets the record origin. <see cref="HosRecordOrigin"/>
        /// </summary>
        HosRecordOrigin RecordOrigin { get; set; }

        /// <summary>
        /// Gets or sets the motor carrier ID.
        /// </summary>
        int? MotorCarrierId { get; set; }

        /// <summary>
        /// Gets or sets the asset ID of the equipment readings.
        /// </summary>
        /// <returns>The asset ID.</returns>
        int? AssetId { get; set; }

        /// <summary>
        /// Gets or sets the last known name of the asset.
        /// </summary>
        string AssetName { get; set; }

        /// <summary>
        /// Gets or sets the trailer ID of the assigned trailer the tractor, if applicable.
        /// </summary>
        int? TrailerId { get; set; }

        /// <summary>
        /// Gets or sets the last known name of the trailer.
        /// </summary>
        string TrailerName { get; set; }

        /// <summary>
        /// Gets or sets the odometer reading from the etch odometer provided by the engine in miles.
        /// </summary>
        decimal? EngineOdometer { get; set; }

        /// <summary>
        /// Gets or sets the distance in miles recorded by the Telematic Device.
        /// </summary>
        decimal? DerivedOdometer { get; set; }

        /// <summary>
        /// Gets or sets the engine's total engine hours.
        /// </summary>
        decimal? TotalEngineHours { get; set; }

        /// <summary>
        /// Gets or sets the longitude coordinate of the starting equipment readings.
        /// </summary>
        decimal? Longitude { get; set; }

        /// <summary>
        /// Gets or sets the latitude coordinate of the equipment readings.
        /// </summary>
        decimal? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the human-readable description of the location as a string.
        /// </summary>
        string LocationDescription { get; set; }

        /// <summary>
        /// Gets or sets the location description source.
        /// </summary>
        HosLocationDescriptionSource? LocationDescriptionSource { get; set; }

        /// <summary>
        /// Gets or sets the distance since the last coordinate.
        /// </summary>
        int DistanceSinceLastCoordinate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an ELD malfunction has occurred.
        /// </summary>
        bool ELDMalfunctionIndicator { get; set; }

        /// <summary>
        /// Gets or sets the is an optional 3 character code that is used to describe an ELD Malfunction.
        /// </summary>
        string ELDMalfunctionCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an ELD diagnostics event has occurred.
        /// </summary>
        bool DataDiagnosticEventIndicator { get; set; }

        /// <summary>
        /// Gets or sets the is an optional 3 character code that is used to describe an ELD Data Diagnostics event.
        /// </summary>
        string DataDiagnosticEventCode { get; set; }

        /// <summary>
        /// Gets or sets optional annotation on a record.
        /// </summary>
        string Annotation { get; set; }

        /// <summary>
        /// Gets or sets the ID of the operator who requested this edit.
        /// </summary>
        int? EditRequestedBy { get; set; }

        /// <summary>
        /// Gets or sets the co-driver ID.
        /// </summary>
        int? CoOperatorId { get; set; }

        /// <summary>
        /// Gets or sets the identifier associated with the record that is changed or requested to be changed.
        /// </summary>
        Guid? OriginalEntryUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the telematic device ID associated to the vehicle when this event was generated.
        /// </summary>
        string ELDInstallationId { get; set; }

        /// <summary>
        /// Gets or sets the start timestamp of the Certified Driver Log containing
        /// this entry.  If this value is null the log entry is not certified.
        /// </summary>
        DateTimeOffset? CertifiedDriverLogStart { get; set; }

        /// <summary>
        /// Gets or sets the ID of the driver log.  If this value is null the log
        /// entry is pending certification or uncertified.
        /// </summary>
        int? CertifiedDriverLogId { get; set; }
    }
}
