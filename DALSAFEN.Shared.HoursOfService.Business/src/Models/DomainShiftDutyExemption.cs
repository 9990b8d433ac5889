/*
 * Pairs a duty exemption with the UTC time span over which it applies.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainShiftDutyExemption : IShiftDutyExemption
    {       
        /// <summary>
        /// Derived from Exemption on each read, so it follows later changes to Exemption and is
        /// null whenever Exemption is null.
        /// </summary>
        public HosDutyExemption? ExemptionMode => Exemption?.ExemptionType;
        public IHosDutyExemption Exemption { get; set; }        
        public DateTimeOffset StartTimestampUtc { get; set; }
        public DateTimeOffset? EndTimestampUtc { get; set; }
    }
}
