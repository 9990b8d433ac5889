using System;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an HOS rule exception type to be used to retrieve HOS rule exception definitions and is also
    /// used within the HOS shift calculation.
    /// </summary>
    public interface IHosRuleException : IHosClaim
    {
        /// <summary>
        /// Gets the exception type defined by this exception.
        /// </summary>
        int ExceptionTypeId { get; }

        /// <summary>
        /// Gets the value defining the drive time offset if a time amount has been configured otherwise null.
        /// </summary>
        TimeSpan? DriveTimeLimitOffset { get; }

        /// <summary>
        /// Gets the value defining the shift time offset if a time amount has been configured.
        /// </summary>
        TimeSpan? ShiftTimeLimitOffset { get;}

        /// <summary>
        /// Gets value indicating whether a shift rest break is bypassed with the usage of this exception.
        /// </summary>
        bool BypassShiftRestBreak { get; }
    }
}
