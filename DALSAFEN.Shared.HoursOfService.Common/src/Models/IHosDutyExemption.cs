using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines a duty exemption to be either yard move or personal conveyance to be used within the HOS shift calculation.
    /// </summary>
    public interface IHosDutyExemption : IHosClaim
    {
        /// <summary>
        /// Gets the exemption type defined by this exemption.
        /// </summary>
        HosDutyExemption ExemptionType { get; }

        /// <summary>
        /// Gets value indicating whether this exemption is omitted from driving time.
        /// </summary>
        bool OmittedFromDriveTime { get; }

        /// <summary>
        /// Gets value indicating whether this exemption is omitted from on-duty driving time.
        /// </summary>
        bool OmittedFromOnDutyTime { get; }
    }
}
