/*
 * Holds an operator's current hours-of-service state as a plain mutable bag of countdown timers,
 * active rule exceptions, the active duty exemption and the source cycle, with no logic of its
 * own.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainOperatorCurrentStatus : IOperatorCurrentStatus
    {
        public Countdown RestingTimer { get; set; }
        public Countdown ShiftResetTimer { get; set; }
        public Countdown CycleResetTimer { get; set; }
        public Countdown RestRequiredTimer { get; set; }
        public Countdown ShiftTimer { get; set; }
        public Countdown DrivingTimer { get; set; }
        public Countdown CycleTimer { get; set; }
        /// <summary>
        /// Not initialised, so this stays null rather than empty until a caller assigns it.
        /// </summary>
        public IEnumerable<IHosRuleException> ActiveExceptions { get; set; }
        public IShiftDutyExemption ActiveDutyExemption { get; set; }       
        public IDriverLogCycle SourceCycle { get; set; }
    }
}
