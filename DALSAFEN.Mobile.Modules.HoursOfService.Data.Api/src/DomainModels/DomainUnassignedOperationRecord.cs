/*
 * Holds a mutable record of an asset's unassigned operation period: its start and end timestamps,
 * odometer readings and location descriptions at each end, and its duty and assignment status.
 * EventType is fixed, and EventCode is computed from OperatorDutyStatus, so both follow the duty
 * status instead of being stored. Every other property is a plain auto-property with no checks, so
 * nulls and default values pass through as set.
 */
using System;
using System.Collections.Generic;

using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class DomainUnassignedOperationRecord : IUnassignedOperationRecord
    {
        public int Id { get; set; }

        public int? AssetId { get; set; }

        public DateTimeOffset EventOccurredOn { get; set; }

        /// <summary>
        /// Settable on its own, apart from EventEndedOn; nothing in this class keeps the two values
        /// in step.
        /// </summary>
        public DateTimeOffset EndTimestamp { get; set; }

        public HosOperatorDutyStatus OperatorDutyStatus { get; set; }

        public string LocationDescription { get; set; }

        public string Annotation { get; set; }

        public AssetOperationType AssetOperationType { get; set; }

        public AssetOperationTimeAssignmentStatus AssignmentStatus { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public string AssetName { get; set; }

        public decimal? EngineOdometer { get; set; }

        public decimal? DerivedOdometer { get; set; }

        public DateTimeOffset EventEndedOn { get; set; }

        public decimal? EndingEngineOdometer { get; set; }

        public decimal? EndingDerivedOdometer { get; set; }

        public string EndingLocationDescription { get; set; }

        public HosLocationDescriptionSource? EndingLocationDescriptionSource { get; set; }

        public string StartingLocationDescription { get; set; }

        public HosLocationDescriptionSource? StartingLocationDescriptionSource { get; set; }

        public int OperatorId { get; set; }

        /// <summary>
        /// Constant for every instance; it does not change when OperatorDutyStatus is set.
        /// </summary>
        public HosEventType EventType => HosEventType.OperatorDutyStatusChange;

        /// <summary>
        /// Computed on each read as the duty status's enum value, so a status whose value is 3
        /// gives 3; it has no setter of its own.
        /// </summary>
        public int EventCode => (int)OperatorDutyStatus;

        /// <summary>
        /// Both the list itself and its entries may be null.
        /// </summary>
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
    }
}
