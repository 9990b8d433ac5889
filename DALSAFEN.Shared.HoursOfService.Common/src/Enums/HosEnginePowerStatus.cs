namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines available status types for automatic HOS recording and logging. The numeric enumerations 
    /// are expected to match the powerdown-reason enumerator defined in the X24 spec.
    /// </summary>
    public enum HosEnginePowerStatus
    {
        /// <summary>
        /// Power up event with conventional location precision. All data logged is accurate for DOT purposes.
        /// </summary>
        PowerUpWithConventionalLocationPrecision = 1,
        /// <summary>
        /// Power up event with reduced location precision. Location may or may not be accurate for DOT purposes.
        /// </summary>
        PowerUpWithReducedLocationPrecision = 2,

        /// <summary>
        /// Shutdown event with conventional location precision. Location and odometer will be resolved during diagnostics and logged.
        /// </summary>
        ShutDownWithConventionalLocationPrecision = 3,

        /// <summary>
        /// Shutdown event with reduced location precision. Location and odometer will be resolved during diagnostics and logged.
        /// </summary>
        ShutDownWithReducedLocationPrecision = 4
    }
}
