using System.Collections.Generic;

using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class PagedResponseDto<T> : IPaginatedQueryResponseDto<T>
    { 
        /// <summary>
        /// Holds one page only; use PageInfo to decide whether more pages follow.
        /// </summary>
        public IEnumerable<T> Collection { get; set; }

        /// <summary>
        /// Only PageInfo has an explicit JSON name; Collection binds by the serializer's default
        /// name matching.
        /// </summary>
        [JsonProperty("pageInfo")]
        public PageInfoOutputDto PageInfo { get; set; }
    }
}
