using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Lightweight object intended to be used when performing
    /// initial bulk queries for grid population and other relatively
    /// simple bulk tasks when we only need to present summary level information
    /// and allow the subject of the DutyDay to initiate other lookups which
    /// provide more detailed information on that exact duty day.
    /// 
    /// This is mostly how the cert screen functions
    /// </summary>
    public interface IDutyDay : ISyncModel
    {
        /// <summary>
        /// LocalId is settable and exists before certification, unlike Id, which stays unset until
        /// the day is certified. Uncertified days must therefore be keyed by LocalId.
        /// </summary>
        int LocalId { get; set; }

        /// <summary>
        /// Local duty day certification id.
        /// Will only be populated once this duty day is successfully certified.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Timestamp of when cert agreement was agreed to.
        /// Will only be populated once this duty day is successfully certified.
        /// </summary>
        DateTimeOffset? CertifiedOn { get; }

        /// <summary>
        /// Beginning timestamp representing the date/day that this dutyDay is
        /// tracking
        /// </summary>
        DateTimeOffset DayStart { get; }

        /// <summary>
        /// Writable so that an edit request can change the shipping number recorded for the day.
        /// </summary>
        string ShippingNumber { get; set; }
    }
}
