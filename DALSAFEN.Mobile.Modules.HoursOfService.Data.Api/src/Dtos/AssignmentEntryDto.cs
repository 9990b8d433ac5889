/*
 * Pairs the duty status requested for a period with the asset operation period that the request
 * refers to.
 */
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssignmentEntryDto
    {
        public HosOperatorDutyStatus? RequestedOperatorDutyStatus { get; set; }
        
        public AssignmentEntryAssetOperationTimesDto AssetOperationTimes { get; set; }
    }
}
