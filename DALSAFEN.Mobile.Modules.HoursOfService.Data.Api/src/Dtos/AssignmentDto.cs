/*
 * Assignment request as exchanged with the API. It holds who asked and when, nullable timestamps
 * for receipt, acknowledgement, approval and rejection, the operator, the times to assign, the
 * current, added and deleted log entries, and the affected duty days.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssignmentDto
    {
        public int Id { get; set; }
        public DateTimeOffset? RequestedOn { get; set; }
        public string RequestedBy { get; set; }
        public DateTimeOffset LogStartedOn { get; set; }
        public DateTimeOffset? ReceivedOn { get; set; }
        public DateTimeOffset? AcknowledgedOn { get; set; }
        public DateTimeOffset? ApprovedOn { get; set; }
        public DateTimeOffset? RejectedOn { get; set; }
        public OperatorDto Operator { get; set; }
        public IEnumerable<AssignmentEntryDto> TimesToAssign { get; set; }
        public IEnumerable<DriverLogEntryDto> Entries { get; set; }
        public IEnumerable<DriverLogEntryDto> AddedEntries { get; set; }
        public IEnumerable<DriverLogEntryDto> DeletedEntries { get; set; }

        public IEnumerable<DutyDayDto> DriverLogs { get; set; }

        /// <summary>
        /// EndTime is skipped by JSON, so it keeps default(DateTimeOffset) after deserialization
        /// until local code sets it.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset EndTime { get; set; }
    }
}
