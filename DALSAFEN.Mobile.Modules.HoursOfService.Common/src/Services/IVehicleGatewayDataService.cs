/*
 * Records locations and engine readings asynchronously for each vehicle, while its reads are
 * synchronous. The reads return the last known location or engine reading by asset id, and all
 * engine readings by vehicle or by vehicle id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IVehicleGatewayDataService
	{
		Task RecordLocation(IMotorCarrierVehicle vehicle, ILocation location);

		Task RecordEngineReading(IMotorCarrierVehicle vehicle, IEngineControlModuleReading readingData);

		/// <summary>
		/// Lookups take an integer asset id, while recording takes the vehicle object; the cutoff
		/// timestamp is optional.
		/// </summary>
		IHosVehicleLocation GetLastKnownLocation(int assetId, DateTimeOffset? asOfTimestamp = null);

		IEngineControlModuleReading GetLastKnownEngineReading(int assetId, DateTimeOffset? asOfTimestamp = null);

		IEnumerable<IEngineControlModuleReading> GetAllEngineReadings(IMotorCarrierVehicle vehicle);

		IEnumerable<IEngineControlModuleReading> GetAllEngineReadings(int vehicleId);
	}
}
