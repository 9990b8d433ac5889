namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the available definitions for diagnostic codes.
    /// </summary>
    public enum HosDiagnostics
    {
        /// <summary>
        /// A malfunction event is recorded to indicate an ELD has a malfunction.
        /// </summary>
        MalfunctionLogged = 1,
        /// <summary>
        /// A clear malfunction event is recorded to indicate an active ELD malfunction is cleared.
        /// </summary>
        MalfunctionCleared = 2,
        /// <summary>
        /// A diagnostic event is recorded/logged to indicate an ELD has a diagnostic event causing potential of a malfunction in the future.
        /// </summary>
        DataDiagnosticsEventLogged = 3,
        /// <summary>
        /// A clear diagnostic event is issued when a previously logged diagnostic event (not indicative of a malfunction) is cleared.
        /// </summary>
        DataDiagnosticsEventCleared = 4
    }
}
