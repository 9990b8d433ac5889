/*
 * Blocks logout while a vehicle is current and the hours-of-service rules name a post-trip
 * inspection form template. Instead of letting logout proceed, it clears the current vehicle and
 * trailer, which its log message describes as triggering the inspection request. With no current
 * vehicle or no such template, logout is allowed.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using static DALSAFEN.Shared.Mobile.Framework.Services.Log;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class BlockLogoutWhenPostTripInspectionRequiredService : IBlockLogoutWhenService, IRegisterInCollection
    {
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IHosRulesService _hosRulesService;

        public BlockLogoutWhenPostTripInspectionRequiredService(IVehicleContextService vehicleContextService, IHosRulesService hosRulesService)
        {
            _vehicleContextService = vehicleContextService;
            _hosRulesService = hosRulesService;
        }

        public async Task<bool> AllowLogoutAsync()
        {
            var requiredInspections = _hosRulesService.GetRequiredInspections();
            // Both conditions must hold to block; a null template id means no post-trip inspection
            // is required.
            if (_vehicleContextService.CurrentVehicle != null && requiredInspections.PostTripAssetFormTemplateId != null)
            {
                Info($"BlockLogoutWhenPostTripInspectionRequiredService - " +
                    $"Current vehicle asset is [{_vehicleContextService?.CurrentVehicle?.Id}] " +
                    $"and post asset trip inspection [{requiredInspections?.PostTripAssetFormTemplateId}] is required " +
                    $"- Triggering inspection request and blocking logout");
                // Both the vehicle and the trailer are set to null, and the cast fixes which
                // parameter type the second null binds to.
                await _vehicleContextService.SetCurrentVehicleAndTrailerAsync(null, (Common.Models.IMotorCarrierAsset)null);
                // The method returns false even after the vehicle has been cleared, so this logout
                // attempt stays blocked.
                return false;
            }
            return true;
        }
    }
}
