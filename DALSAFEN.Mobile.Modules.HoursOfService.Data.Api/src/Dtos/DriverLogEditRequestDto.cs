/*
 * Driver log edit request read from the API. It holds the requester and status timestamps, the
 * operator, the entries to change, the log dates affected, and a shipping number change given as
 * old and new values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEditRequestDto
    {
        public int Id { get; set; }
        
        public DateTimeOffset? RequestedOn { get; set; }

        public string RequestedBy { get; set; }

        public DateTimeOffset? LogStartedOn { get; set; }

        public DateTimeOffset? ReceivedOn { get; set; }

        public DateTimeOffset? AcknowledgedOn { get; set; }

        public DateTimeOffset? ApprovedOn { get; set; }

        public DateTimeOffset? RejectedOn { get; set; }
        
        public OperatorDto Operator { get; set; }

        /// <summary>
        /// The JSON array Entries deserializes into the derived DriverLogEditRequestEntryDto, so
        /// each entry also carries its deletionReason.
        /// </summary>
        [JsonProperty("Entries")]
        public IEnumerable<DriverLogEditRequestEntryDto> DtoEntries { get; set; }

        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }

        public string OldShippingNumber { get; set; }

        public string NewShippingNumber { get; set; }

    }
}
