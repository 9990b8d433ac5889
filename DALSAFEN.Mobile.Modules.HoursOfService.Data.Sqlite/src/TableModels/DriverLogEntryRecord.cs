/*
 * Maps the main SQLite table of driver log entries, keyed by EntryId. It is also the base of
 * DriveTimeAssignmentLogEntryRecord and DriverLogEditEntryRecord, whose tables repeat all these
 * columns. Every property here is a stored column; there are no [Ignore] members.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriverLogEntryRecord : ILocalDriverLogEntry
    {
        /// <summary>
        /// The caller sets this Guid, not SQLite. A second insert with the same value hits the
        /// primary key constraint.
        /// </summary>
        [PrimaryKey]
        public Guid EntryId { get; set; }
        public int OperatorId { get; set; }
        public int? CoOperatorId { get; set; }
        public int SequenceId { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        /// <summary>
        /// sqlite-net stores enum columns such as this one as their integer values unless they are
        /// marked otherwise. Renumbering the enum would therefore change how existing rows read.
        /// </summary>
        public HosRecordStatus RecordStatus { get; set; }
        public HosRecordOrigin RecordOrigin { get; set; }
        public int? MotorCarrierId { get; set; }
        public HosEventType EventType { get; set; }
        public int EventCode { get; set; }
        public int? AssetId { get; set; }
        public string AssetName { get; set; }
        public int? TrailerId { get; set; }
        public string TrailerName { get; set; }
        public decimal? EngineOdometer { get; set; }
        public decimal? DerivedOdometer { get; set; }
        public decimal? TotalEngineHours { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Latitude { get; set; }
        public string LocationDescription { get; set; }
        public HosLocationDescriptionSource? LocationDescriptionSource { get; set; }
        public int DistanceSinceLastCoordinate { get; set; }
        public bool ELDMalfunctionIndicator { get; set; }
        public string ELDMalfunctionCode { get; set; }
        public bool DataDiagnosticEventIndicator { get; set; }
        public string DataDiagnosticEventCode { get; set; }
        public string Annotation { get; set; }
        public int? EditRequestedBy { get; set; }
        /// <summary>
        /// Holds whatever value was last written; nothing in this class sets or computes it.
        /// </summary>
        public bool IsSynced { get; set; }
        public Guid? OriginalEntryUniqueId { get; set; }
        public string ELDInstallationId { get; set; }
        public DateTimeOffset? CertifiedDriverLogStart { get; set; }
        public int? CertifiedDriverLogId { get; set; }
        public bool CanEdit { get; set; }
    }
}
