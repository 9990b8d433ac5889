/*
 * Outer JSON envelope whose getDriverLogRequestsPage field holds the page of edit requests.
 */
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEditRequestListResponseParentDto
    {
        [JsonProperty("getDriverLogRequestsPage")]
        public DriverLogEditRequestListResponseDto Response { get; set; }
    }
}
