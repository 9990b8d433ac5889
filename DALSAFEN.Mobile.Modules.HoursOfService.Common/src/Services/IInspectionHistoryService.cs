/*
 * Adds two members to history purging: a check for a recent inspection and a notice that trip
 * inspections are complete.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IInspectionHistoryService : IPurgeHistoryService
	{
		/// <summary>
		/// The two boolean flags, together with the template id, choose the kind of inspection
		/// being checked.
		/// </summary>
		System.Threading.Tasks.Task<bool> HasRecentInspection(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, int inspectionTemplateId, bool isVehicleInspection, bool isPostTripInspection);

		void TripInspectionsComplete(IMotorCarrierVehicle vehicleAsset, IMotorCarrierAsset trailer);
	}
}
