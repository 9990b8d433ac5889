using System;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A rule set as the device keeps it: the calculation rules with the carrier's settings and
    /// required inspection forms. The time zone follows TimeZoneLabel (an IANA id) when one is set.
    /// </summary>
    public class HosRuleSetBase : BaseHosCalculationRules, IHosRuleSetWithInspectionTemplateIds
    {
        public int VehicleId { get; set; }
        public int OperatorId { get; set; }
        public string Name { get; set; }
        public bool IsInspectionRequired { get; set; }
        public bool IsOperatorLogMandatory { get; set; }
        public bool AllowYardMove { get; set; }
        public bool AllowPersonalConveyance { get; set; }
        public bool AllowAdverseDrivingConditionsException { get; set; }
        public bool Allow16HourShortHaulException { get; set; }
        public bool AllowOversizeLoadException { get; set; }
        public TimeSpan DayStartTime { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public string TimeZoneName { get; set; }
        public string TimeZoneLabel { get; set; }
        public BaseLandmark WorkLocationLandmark { get; set; }
        public ILandmark WorkLocation => WorkLocationLandmark;
        public int? PreTripAssetFormTemplateId { get; set; }
        public int? PostTripAssetFormTemplateId { get; set; }
        public int? PreTripTrailerFormTemplateId { get; set; }
        public int? PostTripTrailerFormTemplateId { get; set; }

        public override TimeZoneInfo TimeZoneInfo
        {
            get => !string.IsNullOrEmpty(TimeZoneLabel) && TimeZoneInfo.TryFindSystemTimeZoneById(TimeZoneLabel, out var timeZone)
                ? timeZone
                : base.TimeZoneInfo;
            set => base.TimeZoneInfo = value;
        }
    }
}
