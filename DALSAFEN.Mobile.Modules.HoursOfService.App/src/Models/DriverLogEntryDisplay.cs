/*
 * Holds one driver log entry as a mutable set of properties for display, implementing both
 * IDriverLogEntry and IStatusEvent so one object can be handed to code expecting either. Every
 * member is a plain auto-property except DutyStatus, which has no setter and is worked out from
 * EventType and EventCode each time it is read.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;


namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Models
{
    public class DriverLogEntryDisplay: IDriverLogEntry, IStatusEvent
	{
		public Guid EntryId { get; set; }
		public int SequenceId { get; set; }
        public HosRecordStatus RecordStatus { get; set; }
        public HosRecordOrigin RecordOrigin { get; set; }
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
		public string LocationDescription { get; set; }
		public HosLocationDescriptionSource? LocationDescriptionSource { get; set; }
		public int DistanceSinceLastCoordinate { get; set; }
		public bool ELDMalfunctionIndicator { get; set; }
		public string ELDMalfunctionCode { get; set; }
		public bool DataDiagnosticEventIndicator { get; set; }
        public string DataDiagnosticEventCode { get; set; }
        public string Annotation { get; set; }
		public int? EditRequestedBy { get; set; }
		public int? CoOperatorId { get; set; }
		public Guid? OriginalEntryUniqueId { get; set; }
		public string ELDInstallationId { get; set; }
		public DateTimeOffset? CertifiedDriverLogStart { get; set; }
		public int? CertifiedDriverLogId { get; set; }
        public int OperatorId { get; set; }
        public HosEventType EventType { get; set; }
        public int EventCode { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        public string ExemptionMessage { get; set; }
        public bool ExemptionStatus { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }

        /// <summary>
        /// Computed on every read rather than stored, so changing EventType or EventCode changes
        /// the result at once. Only a duty-status-change event turns its EventCode into a duty
        /// status; an entry of any other event type reports OffDuty whatever its code is.
        /// </summary>
        public HosOperatorDutyStatus DutyStatus
        {
            get
            {
                if (EventType == HosEventType.OperatorDutyStatusChange)
                {
                    // A plain enum cast with no range check, so an EventCode with no matching
                    // HosOperatorDutyStatus member still comes back carrying that numeric value.
                    return (HosOperatorDutyStatus)EventCode;
                }
                else
                {
                    return HosOperatorDutyStatus.OffDuty;
                }
            }
        }
	}
}
