/*
 * Mutable shift duty exemption holding an optional exemption mode, the exemption itself, a UTC
 * start and an optional UTC end.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Models
{
    internal class EditedDutyExemption : IShiftDutyExemption
    {
        public HosDutyExemption? ExemptionMode { get; set; }
        public IHosDutyExemption Exemption { get; set; }
        public DateTimeOffset StartTimestampUtc { get; set; }
        public DateTimeOffset? EndTimestampUtc { get; set; }
    }
}
