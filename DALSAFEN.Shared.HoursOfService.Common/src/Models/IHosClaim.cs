namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines a claim of an exemption or exception.
    /// </summary>
    public interface IHosClaim
    {
        /// <summary>
        /// Gets the display name of the exemption or exception.
        /// </summary>
        string DisplayName { get;  }

        /// <summary>
        /// Gets value indicating whether a comment is required as part of the claim.
        /// </summary>
        bool ClaimCommentRequired { get; }
    }
}
