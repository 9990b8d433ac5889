/*
 * Contract for an auto-recorded status event tied to an asset operation, with assignment status,
 * requested duty status, motor carrier and a read-only odometer.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IAssignmentEntry : IAutoRecordedEvent, IStatusEvent
    {

        HosOperatorDutyStatus? RequestedOperatorDutyStatus { get; set; }
        /// <summary>
        /// The new members hide inherited ones of the same name, so an implementer may need to
        /// supply both; Id here allows null.
        /// </summary>
        new int? Id { get; set; }
        AssetOperationTimeAssignmentStatus? AssignmentStatus { get; set; }
        AssetOperationType? AssetOperationType { get; set; }
        new HosOperatorDutyStatus? OperatorDutyStatus { get; set; }
        new string LocationDescription { get; set; }
        new string Annotation { get; set; }
        int MotorCarrierId { get; set; }
        decimal? Odometer { get; }
    }
}
