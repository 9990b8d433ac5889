/*
 * Holds one driver log entry as settable properties with no logic of its own. It covers who
 * recorded the entry and when, its event type and code, the vehicle and trailer, odometer and
 * engine-hour readings, position and location text, malfunction and diagnostic flags, and sync and
 * certification state.
 */
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainDriverLogEntry : ILocalDriverLogEntry
    {
        public Guid EntryId { get; set; }
        public int OperatorId { get; set; }
        public int? CoOperatorId { get; set; }
        public int SequenceId { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        public HosRecordStatus RecordStatus { get; set; }
        public HosRecordOrigin RecordOrigin { get; set; }
        public int? MotorCarrierId { get; set; }
        public HosEventType EventType { get; set; }
        /// <summary>
        /// Raw integer whose meaning depends on EventType. The duty-status subclass reads and
        /// writes it as HosOperatorDutyStatus through plain casts, with no range check.
        /// </summary>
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
        /// <summary>
        /// Non-nullable, like SequenceId and the bool flags, so an entry that never set it reads as
        /// 0.
        /// </summary>
        public int DistanceSinceLastCoordinate { get; set; }
        public bool ELDMalfunctionIndicator { get; set; }
        public string ELDMalfunctionCode { get; set; }
        public bool DataDiagnosticEventIndicator { get; set; }
        public string DataDiagnosticEventCode { get; set; }
        public string Annotation { get; set; }
        public int? EditRequestedBy { get; set; }
        public bool IsSynced { get; set; }
        public Guid? OriginalEntryUniqueId { get; set; }
        public string ELDInstallationId { get; set; }
        public DateTimeOffset? CertifiedDriverLogStart { get; set; }
        public int? CertifiedDriverLogId { get; set; }
        public bool CanEdit { get; set; }
    }
}
