namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines available change types for a settings revision.
    /// </summary>
    public enum HosCoDriverChange
    {
        /// <summary>
        /// A co-driver has been registered and added to the authorized limit.
        /// </summary>
        Added,
        /// <summary>
        /// A co-driver has been removed and removed from the authorized limit, and the count has decreased.
        /// </summary>
        Removed,
    }
}
