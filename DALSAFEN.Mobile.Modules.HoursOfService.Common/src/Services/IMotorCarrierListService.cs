/*
 * Declares carrier listing with an optional flag to refresh from the remote source, asynchronous
 * get and set of a cached carrier, and a method that starts listening for changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IMotorCarrierListService
	{
		Task<IEnumerable<IMotorCarrier>> GetAvailableMotorCarriersAsync(bool refreshFromRemote = false);

		Task SetCachedMotorCarrier(IMotorCarrier carrier);

		Task<IMotorCarrier> GetCachedMotorCarrier();

		void StartListeningForChanges();
	}
}
