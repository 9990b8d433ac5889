/*
 * One page of unassigned asset operation times that inherits all members from PagedResponseDto and
 * is typed for paginated query handlers.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class GetUnassignedAssetOperationTimesPageDto : PagedResponseDto<UnassignedDriveTimeEntryDto>, IPaginatedQueryResponseDto<UnassignedDriveTimeEntryDto>
    {
       
    }
}
