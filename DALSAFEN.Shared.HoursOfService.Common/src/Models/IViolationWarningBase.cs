using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines a warning or violation as calculated from an operator's HOS parameters.
    /// </summary>
    public interface IViolationWarningBase
    {
        /// <summary>
        /// Gets the type of violation as defined by this class.
        /// </summary>
        HosViolationType ViolationType { get; }

        /// <summary>
        /// Gets the violation description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets an indicator of when the violation/warning occurred or will occur.
        /// </summary>
        DateTimeOffset? Timestamp { get; }
        /// <summary>
        /// Gets value indicating whether this is a warning or a violation.
        /// </summary>
        bool IsWarning { get; }

        /// <summary>
        /// Gets the amount of time that remains before the operator is in violation.
        /// </summary>
        TimeSpan? WarningTimeRemaining { get; }

        /// <summary>
        /// Gets the total amount of time in a violated state.
        /// </summary>
        TimeSpan? Duration { get; }

        /// <summary>
        /// Gets the indicator when the violation indicates an over limit state.
        /// </summary>
        bool ExceededLimit { get; }
    }
}
