/*
 * Adds two asynchronous operations to history purging: one takes a driver log entry and returns an
 * entry, and the other builds a formatted description from a latitude and a longitude.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface ILocationDescriptionService : IPurgeHistoryService
	{
		Task<IDriverLogEntry> SetLocationDescriptionAsNeeded(IDriverLogEntry driverLogEnty);

		Task<string> GetFormattedLocationDescription(double latitude, double longitude);
	}
}
