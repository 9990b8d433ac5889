using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an exception that has been claimed.
    /// </summary>
    public interface IClaimedShiftDutyException
    {
        /// <summary>
        /// The exception type ID.
        /// </summary>
        int ExceptionTypeId { get; }


        /// <summary>
        /// The mode of the exception (typically End Exception mode Origin).
        /// </summary>
        HosDutyException? ExceptionMode { get; }

        /// <summary>
        /// Gets or sets defined exception associated with this claim.
        /// </summary>
        IHosRuleException Exception { get; set; }
        /// <summary>
        /// The timestamp of the claim.
        /// </summary>
        DateTimeOffset Timestamp { get; }
        /// <summary>
        /// The annotation for the claim.
        /// </summary>
        string Annotation { get; }
    }
}
