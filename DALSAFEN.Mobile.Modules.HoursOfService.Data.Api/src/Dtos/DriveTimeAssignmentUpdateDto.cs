/*
 * Status update for the request named by RequestId, with one nullable timestamp each for received,
 * acknowledged, approved and rejected.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriveTimeAssignmentUpdateDto
    {
        public int RequestId { get; set; }
        public DateTimeOffset? ReceivedOn { get; set; }
        public DateTimeOffset? AcknowledgedOn { get; set; }
        public DateTimeOffset? ApprovedOn { get; set; }
        public DateTimeOffset? RejectedOn { get; set; }
    }
}
