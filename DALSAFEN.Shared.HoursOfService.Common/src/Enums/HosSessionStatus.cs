namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the status of an HOS session.
    /// </summary>
    public enum HosSessionStatus
    {
        /// <summary>
        /// Default session status, meaning an operator is not logged in.
        /// </summary>
        None = 0,
        /// <summary>
        /// Status for when an operator logs in via a mobile application.
        /// </summary>
        Login = 1,

        /// <summary>
        /// Status for when an operator has logged out.
        /// </summary>
        Logout = 2,

    }
}
