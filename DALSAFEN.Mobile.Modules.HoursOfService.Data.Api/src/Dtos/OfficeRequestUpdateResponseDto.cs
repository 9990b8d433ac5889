using System;
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class OfficeRequestUpdateResponseDto : IOfficeRequest, IAffectsMultipleLogDates
    {
        /// <summary>
        /// Each status timestamp is nullable; a null means that step has not happened, and
        /// ValidateResponse compares ApprovedOn and RejectedOn against the request to decide
        /// success.
        /// </summary>
        public DateTimeOffset? ReceivedOn { get; set; }

        public DateTimeOffset? AcknowledgedOn { get; set; }

        public DateTimeOffset? ApprovedOn { get; set; }

        public DateTimeOffset? RejectedOn { get; set; }

        public int Id { get; set; }

        public DateTimeOffset? RequestedOn { get; set; }

        public string RequestedBy { get; set; }

        public DateTimeOffset? LogStartedOn { get; set; }

        /// <summary>
        /// Dates the request touches; entries may be null, so consumers must check each one.
        /// </summary>
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }

        public int OperatorId { get; set; }
    }
}
