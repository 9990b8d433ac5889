/*
 * One page of DriverLogEditRequestDto items that inherits all members from PagedResponseDto and is
 * typed as IPaginatedQueryResponseDto for paging code.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class DriverLogEditRequestListResponseDto : PagedResponseDto<DriverLogEditRequestDto>, IPaginatedQueryResponseDto<DriverLogEditRequestDto>
    {
    }
}
