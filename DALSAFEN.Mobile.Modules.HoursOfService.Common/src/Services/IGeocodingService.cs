/*
 * Declares geocoding in both directions over Xamarin.Essentials types: a Location yields
 * placemarks, and an address string yields locations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IGeocodingService
	{
		Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location);

		Task<IEnumerable<Location>> GetLocationsAsync(string address);
	}
}
