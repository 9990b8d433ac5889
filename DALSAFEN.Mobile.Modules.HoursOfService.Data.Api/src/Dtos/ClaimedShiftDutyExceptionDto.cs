/*
 * Duty exception claimed by an operator, exposed through IClaimedShiftDutyException, with
 * claimedOn mapped to Timestamp.
 */
using Newtonsoft.Json;
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class ClaimedShiftDutyExceptionDto : IClaimedShiftDutyException
    {
        [JsonProperty("claimedOn")]
        public DateTimeOffset Timestamp { get; set; }
        public int ExceptionTypeId { get; set; }
        [JsonIgnore]
        public HosDutyException? ExceptionMode
        {
            // This is a plain cast, so an unknown ID yields an unnamed enum value, and the result
            // is never null despite the nullable type.
            get { return (HosDutyException)ExceptionTypeId; }
        }
        [JsonIgnore]
        public IHosRuleException Exception { get; set; }
        public string Annotation { get; set; }
        public int OperatorId { get; set; }
    }
}
