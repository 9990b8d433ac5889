namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Specifies the level of precision for any given intermediate log.
    /// <remarks>
    /// This usually indicates low precision locations for systems not using truncated coordinates.
    /// </remarks>
    /// </summary>
    public enum HosIntermediateLogLocationPrecision
    {
        /// <summary>
        /// Exact mobile time and location.
        /// </summary>
        Conventional = 1,
        /// <summary>
        /// Approximation at best.
        /// </summary>
        Reduced
    }
}
