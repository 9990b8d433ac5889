/*
 * An auto-recorded status event for asset operation time not yet assigned, which may affect
 * several log dates, with non-nullable duty status, operation type and assignment status.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IUnassignedOperationRecord : IAutoRecordedEvent, IStatusEvent, IAffectsMultipleLogDates
    {
        int Id { get; set; }

        /// <summary>
        /// Unlike in IAssignmentEntry, this duty status cannot be null.
        /// </summary>
        new HosOperatorDutyStatus OperatorDutyStatus { get; set; }

        new string LocationDescription { get; set; }

        new string Annotation { get; set; }

        AssetOperationType AssetOperationType { get; set; }

        AssetOperationTimeAssignmentStatus AssignmentStatus { get; set; }
    }
}
