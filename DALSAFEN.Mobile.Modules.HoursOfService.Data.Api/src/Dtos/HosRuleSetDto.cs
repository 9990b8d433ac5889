/*
 * An hours-of-service rule set. It holds a name, a day start time, and which exceptions, yard
 * moves and personal conveyance are allowed. It also nests the time zone, operator type, log
 * exemption, multi-day cycle basis and work-location landmark, plus optional pre-trip and
 * post-trip form template IDs for asset and trailer.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class HosRuleSetDto
    {
        public bool IsDefault { get; set; }
        public int Id { get; set; }
        public string OperationRuleName { get; set; }
        public TimeSpan DayStartTime { get; set; }
        public bool IsDriverLogMandatory { get; set; }
        public bool AllowYardMove { get; set; }
        public bool AllowPersonalConveyance { get; set; }
        public bool AllowAdverseDrivingConditionsException { get; set; }
        public bool Allow16HourShortHaulException { get; set; }
        public bool AllowOversizedLoadException { get; set; }
        /// <summary>
        /// Notes is typed object, so Newtonsoft fills it with whatever JSON token arrives, such as
        /// a string or a JObject.
        /// </summary>
        public object Notes { get; set; }

        public TimeZoneDto TimeZone { get; set; }
        public OperatorTypeDto OperatorType { get; set; }
        public LogExemptionTypeDto LogExemptionType { get; set; }
        public MultidayBasisTypeDto MultidayBasisType { get; set; }
        public LandmarkDto WorkLocationLandmark { get; set; }
        /// <summary>
        /// Each template ID is null when the JSON has no value for it.
        /// </summary>
        public Nullable<int> PreTripAssetFormTemplateId { get; set; }
        public Nullable<int> PostTripAssetFormTemplateId { get; set; }
        public Nullable<int> PreTripTrailerFormTemplateId { get; set; }
        public Nullable<int> PostTripTrailerFormTemplateId { get; set; }
    }
}
