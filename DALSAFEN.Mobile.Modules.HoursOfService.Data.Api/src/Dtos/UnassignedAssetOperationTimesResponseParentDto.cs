/*
 * Outer JSON envelope whose getUnassignedAssetOperationTimesPage field holds one page of
 * unassigned drive time entries.
 */
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class UnassignedAssetOperationTimesResponseParentDto
    {
        [JsonProperty("getUnassignedAssetOperationTimesPage")]
        public GetUnassignedAssetOperationTimesPageDto Response { get; set; }
    }
}
