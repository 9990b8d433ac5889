using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    /// <summary>
    /// One page of a paged server query: its items and where the page stands.
    /// </summary>
    interface IPaginatedQueryResponseDto<T>
    {
        IEnumerable<T> Collection { get; }

        PageInfoOutputDto PageInfo { get; }
    }
}
