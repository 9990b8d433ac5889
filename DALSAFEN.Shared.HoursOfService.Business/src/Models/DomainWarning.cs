/*
 * Builds a warning from its type, the time remaining before the limit and the rules. IsWarning
 * marks it, and Timestamp, Duration and ExceededLimit keep their defaults.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainWarning : DomainViolationWarningBase
    {
        public DomainWarning(HosViolationType warningType, TimeSpan warningTimeRemaining, IHosCalculationRules calculationRules)
            : base(warningType, calculationRules)
        {
            WarningTimeRemaining = warningTimeRemaining;
            IsWarning = true;
        }
    }
}
