/*
 * Mutable duty-status log entry whose event type is fixed to a duty status change and whose event
 * code follows Status, with defaults marking it as entered by the operator.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Models
{
    public class CreatedDriverLogEntry : IDriverLogEntry, IStatusEvent
    {
        /// <summary>
        /// Fixed, so CanEdit with enforcement off always treats this entry as editable.
        /// </summary>
        public HosEventType EventType => HosEventType.OperatorDutyStatusChange;
        public HosOperatorDutyStatus Status { get; set; }
        public int OperatorId { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        /// <summary>
        /// Follows Status, so setting Status to Driving makes this equal the Driving code that
        /// CanEdit checks against.
        /// </summary>
        public int EventCode => (int)Status;
        public string LocationDescription { get; set; }
        public int DistanceSinceLastCoordinate { get; set; }
        /// <summary>
        /// Always false, independent of RecordOrigin, which can still be set to any origin.
        /// </summary>
        public bool AutomaticallyRecorded => false;
        public Guid EntryId { get; set; }
        public int SequenceId { get; set; }
        public HosRecordStatus RecordStatus { get; set; }
        /// <summary>
        /// With this default a Driving entry passes CanEdit's origin check unless set to
        /// automatically recorded.
        /// </summary>
        public HosRecordOrigin RecordOrigin { get; set; } = HosRecordOrigin.EnteredByOperator;
        public int? MotorCarrierId { get; set; }
        public int? AssetId { get; set; }
        public string AssetName { get; set; }
        public int? TrailerId { get; set; }
        public string TrailerName { get; set; }
        public decimal? EngineOdometer { get; set; }
        public decimal? DerivedOdometer { get; set; }
        public decimal? TotalEngineHours { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Latitude { get; set; }
        public bool ELDMalfunctionIndicator { get; set; }
        public string ELDMalfunctionCode { get; set; }
        public bool DataDiagnosticEventIndicator { get; set; }
        public string DataDiagnosticEventCode { get; set; }
        public int? CoOperatorId { get; set; }
        public Guid? OriginalEntryUniqueId { get; set; }
        public string ELDInstallationId { get; set; }
        public string Annotation { get; set; }
        public int? EditRequestedBy { get; set; }
        /// <summary>
        /// Nullable, so the user-entered default can be cleared.
        /// </summary>
        public HosLocationDescriptionSource? LocationDescriptionSource { get; set; } = HosLocationDescriptionSource.UserEntered;
        public DateTimeOffset? CertifiedDriverLogStart { get; set; }
        public int? CertifiedDriverLogId { get; set; }
    }
}
