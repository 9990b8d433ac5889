/*
 * Wraps the single rule set, OperationRule, that an asset override carries.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssetRuleOverrideDto
    {
        public HosRuleSetDto OperationRule { get; set; }
    }
}
