namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the types of HOS violations.
    /// </summary>
    public enum HosViolationType
    {
        /// <summary>
        /// Identifies no break in that has been taken.
        /// </summary>
        Rest,
        /// <summary>
        /// Identifies a shift period in excess of X hours.
        /// </summary>
        Shift,
        /// <summary>
        /// Identifies a shift period in excess of a Y amount of hours within X days.
        /// </summary>
        Cycle,
        /// <summary>
        /// Identifies a shift period in excess of X hours on duty.
        /// </summary>
        Driving
    }
}
