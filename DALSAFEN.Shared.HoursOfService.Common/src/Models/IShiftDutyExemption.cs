using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents an HOS Shift Duty eempption.
    /// </summary>
    public interface IShiftDutyExemption
    {
        /// <summary>
        /// Gets the control setting for this claim.
        /// </summary>
        HosDutyExemption? ExemptionMode { get; }
        /// <summary>
        /// Gets or sets the defined duty exemption that was claimed in this shift.
        /// </summary>
        IHosDutyExemption Exemption { get; set; }
        /// <summary>
        /// Gets the date of first application of this exemption set.
        /// </summary>
        /// Gets the first effective date of this claim in UTC.
        DateTimeOffset StartTimestampUtc { get; }
        /// <summary>
        /// Gets the last effective date of this claim in UTC. Null if infinite; otherwise returns the exception or other event limiting the time.
        /// </summary>
        DateTimeOffset? EndTimestampUtc { get; set; }
    }
}
