/*
 * Maps a SQLite table of unassigned operation periods keyed by an Id the caller supplies. Each row
 * holds start and end times, odometers and locations. It implements IUnassignedOperationRecord,
 * and its two get-only members present every row as an operator duty status change event.
 */
using SQLite;
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class UnassignedOperationTimeRecord : IUnassignedOperationRecord
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? AssetId { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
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
        public int OperatorId { get; set; }
        public decimal? EndingEngineOdometer { get; set; }
        public decimal? EndingDerivedOdometer { get; set; }
        public string EndingLocationDescription { get; set; }
        public HosLocationDescriptionSource? EndingLocationDescriptionSource { get; set; }
        public string StartingLocationDescription { get; set; }
        public HosLocationDescriptionSource? StartingLocationDescriptionSource { get; set; }

        /// <summary>
        /// The same for every row. There is no setter, so nothing read from the table can change
        /// it.
        /// </summary>
        public HosEventType EventType => HosEventType.OperatorDutyStatusChange;

        /// <summary>
        /// Derived on each read from OperatorDutyStatus: for example, a status whose underlying
        /// enum value is 3 gives an EventCode of 3.
        /// </summary>
        public int EventCode => (int)OperatorDutyStatus;

        /// <summary>
        /// Not a column, so it is null after a load and lost on save.
        /// </summary>
        [Ignore]
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
    }
}
