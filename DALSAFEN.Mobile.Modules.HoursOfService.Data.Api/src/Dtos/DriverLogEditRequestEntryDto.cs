/*
 * Driver log entry inside an edit request that adds a reason, read from deletionReason, for
 * deleting it.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEditRequestEntryDto : DriverLogEntryDto
    {
        [JsonProperty("deletionReason")]
        public string DeleteReason { get; set; }
    }
}
