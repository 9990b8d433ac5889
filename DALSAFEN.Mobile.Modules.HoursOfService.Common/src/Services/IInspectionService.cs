/*
 * Declares the inspection flow: Init, asynchronous checks for pending vehicle and trailer
 * inspections, starters for post-trip inspections, a settable bypass flag, and a request to show
 * an asset's inspection history.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IInspectionService
	{
		void Init();

		Task<bool> GetIsVehicleInspectionPendingAsync();

		Task<bool> GetIsTrailerInspectionPendingAsync();

		Task StartVehiclePostTripInspectionAsync();

		Task StartTrailerPostTripInspectionAsync();

		bool BypassPostTripInspections { get; set; }

		void RequestAssetInspectionHistoryDialog(Guid? coreAssetId, DateTime dateTime, DateTimeOffset maxHistory);
	}
}
