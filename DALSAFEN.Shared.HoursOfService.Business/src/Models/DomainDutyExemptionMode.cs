/*
 * Holds one duty exemption type together with settable flags for leaving it out of drive time or
 * on-duty time, a display name, and whether a claim comment is required.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainDutyExemptionMode : IHosDutyExemption
    {
        /// <summary>
        /// Only the exemption type is set here, so both omission flags start false and the name
        /// starts null.
        /// </summary>
        public DomainDutyExemptionMode(HosDutyExemption hosDutyExemption)
        {
            ExemptionType = hosDutyExemption;
        }

        public HosDutyExemption ExemptionType { get; set; }

        public bool OmittedFromDriveTime { get; set; }

        public bool OmittedFromOnDutyTime { get; set; }

        public string DisplayName { get; set; }

        public bool ClaimCommentRequired { get; set; }
    }
}
