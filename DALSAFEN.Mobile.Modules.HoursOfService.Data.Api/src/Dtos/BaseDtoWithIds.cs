/*
 * Base for DTOs that carry a server Id, implementing ISyncModel through a virtual IsSynced flag
 * that JSON serialization skips.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    internal class BaseDtoWithIds: ISyncModel
    {
        [JsonIgnore]
        public virtual bool IsSynced { get; set; }
        [JsonProperty(PropertyName = "Id")]
        public int Id { get; set; }
    }
}
