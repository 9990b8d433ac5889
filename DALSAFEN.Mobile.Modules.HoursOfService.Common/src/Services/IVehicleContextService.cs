/*
 * Tracks the current vehicle and trailer and whether the vehicle was picked manually. It declares
 * change events that each pass two values. It has setters for the vehicle, the trailer or both,
 * plus a clear-and-disconnect call. It runs an auto-connection loop driven by an IVehicleScanner.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IVehicleContextService
	{
		/// <summary>
		/// Unlike the next two events, which each pass two values of one type, this one passes a
		/// vehicle and a trailer.
		/// </summary>
		event Action<IMotorCarrierVehicle, IMotorCarrierAsset> CurrentVehicleOrTrailerChanged;

		event Action<IMotorCarrierVehicle, IMotorCarrierVehicle> CurrentVehicleChanged;

		event Action<IMotorCarrierAsset, IMotorCarrierAsset> CurrentTrailerChanged;

		event Action RequestAssetSearch;

		event Action VehicleConnected;

		IMotorCarrierVehicle CurrentVehicle { get; }

		bool CurrentVehicleWasManuallySelected { get; }

		IMotorCarrierAsset CurrentTrailer { get; }

		Task SetCurrentVehicleAsync(IMotorCarrierVehicle vehicle);

		Task SetCurrentVehicleAndTrailerAsync(IMotorCarrierVehicle vehicle, string trailer);

		Task SetCurrentVehicleAndTrailerAsync(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer);

		Task SetCurrentTrailerAsync(string trailer);

		Task SetCurrentTrailerAsync(IMotorCarrierAsset trailer);

		Task ClearAndDisconnectVehicleAndTrailerAsync();

		/// <summary>
		/// The duty status monitor is supplied through this setter rather than through a method
		/// argument.
		/// </summary>
		void SetDutyStatusMonitoringService(IDutyStatusMonitoringService monitor);

		Task StartAutoConnectionLoopAsync(IVehicleScanner vehicleScanner);
	}
}
