namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the available HOS events to be recorded.
    /// </summary>
    public enum HosEventType
    {
        /// <summary>
        /// Unspecified event type.
        /// </summary>
        None = 0,
        /// <summary>
        /// An operator status change event.
        /// </summary>
        OperatorDutyStatusChange = 1,
        /// <summary>
        /// An intermediate log event.
        /// </summary>
        IntermediateLog = 2,
        /// <summary>
        /// A change to the active exemption settings.
        /// </summary>
        DutyExemptionChange = 3,

        /// <summary>
        /// A certification of a driver log.
        /// </summary>
        RecordCertification = 4,

        /// <summary>
        /// An authentication/session event (login/logout).
        /// </summary>
        SessionStatusChange = 5,

        /// <summary>
        /// A change to the engine operational event (power up/power down).
        /// </summary>
        EnginePowerState = 6,

        /// <summary>
        /// A event indication ELD malfunctions or data diagnostics changes.
        /// </summary>
        Diagnostics = 7,
        /// <summary>
        /// A change to one or more co-driver(s).
        /// </summary>
        CoDriverChange = 100,
        /// <summary>
        /// A change to the logging exemption.
        /// </summary>
        LoggingExemptionChange = 101,
    }
}
