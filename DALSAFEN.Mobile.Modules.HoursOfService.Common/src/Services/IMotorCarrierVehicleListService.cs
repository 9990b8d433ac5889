/*
 * Declares fleet and trailer queries for the current carrier or a given carrier, a vehicle lookup
 * by asset id, and saving a fleet together with its per-asset rules.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IMotorCarrierVehicleListService
	{
		Task<IEnumerable<IMotorCarrierVehicle>> GetCurrentMotorCarrierFleetAsync();

		Task<IEnumerable<IMotorCarrierVehicle>> GetMotorCarrierFleetAsync(IMotorCarrier carrier);

		Task<IEnumerable<IMotorCarrierAsset>> GetCurrentMotorCarrierTrailersAsync();

		Task<IMotorCarrierVehicle> GetDriverLogVehicle(int assetId);

		Task SaveFleetAsync(IMotorCarrier carrier, IEnumerable<IMotorCarrierVehicleWithRules> assets);
	}
}
