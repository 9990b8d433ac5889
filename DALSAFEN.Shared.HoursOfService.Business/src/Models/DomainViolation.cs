/*
 * Builds a violation from its type, its time and the amount by which the limit was exceeded, and
 * leaves the wording to the base class.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainViolation : DomainViolationWarningBase
    {
        public DomainViolation(HosViolationType violationType, DateTimeOffset timestamp, TimeSpan limitExceededBy,
            IHosCalculationRules hosCalculationRules)
            : base(violationType, hosCalculationRules)
        {
            Timestamp = timestamp;
            Duration = limitExceededBy;
            // This flag sets a violation apart from a DomainWarning, which sets IsWarning instead
            // and leaves ExceededLimit false.
            ExceededLimit = true;
        }
    }
}
