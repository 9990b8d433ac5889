/*
 * Converts between coordinates and addresses with the Android Geocoder, mapping native Address
 * results into Xamarin.Essentials Placemark and Location objects. Each lookup creates and disposes
 * its own Geocoder and asks for at most 10 results. A null result or any exception becomes an
 * empty sequence, so callers never receive null. Failures are logged as warnings when internet
 * access is reported, and only as info otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;
using AndroidLocation = Android.Locations;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidGeocodingService : IGeocodingService
    {
        public async Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Placemark>> GetPlacemarksAsync(Xamarin.Essentials.Location location)
        {
            try
            {
                using (var geocoder = new AndroidLocation.Geocoder(Xamarin.Essentials.Platform.AppContext))
                {
                    // The 10 caps how many addresses come back; fewer or none are possible.
                    var placemarks = await geocoder.GetFromLocationAsync(location.Latitude, location.Longitude, 10);
                    // Select is lazy, so the mapping runs when the caller enumerates, after the
                    // using block has disposed the geocoder; the mapping reads only the returned
                    // Address objects, not the geocoder.
                    return placemarks?.Select(source => new Xamarin.Essentials.Placemark
                    {
                        AdminArea = source.AdminArea,
                        CountryCode = source.CountryCode,
                        CountryName = source.CountryName,
                        FeatureName = source.FeatureName,
                        Locality = source.Locality,
                        Location = ToXfLocation(source),
                        PostalCode = source.PostalCode,
                        SubAdminArea = source.SubAdminArea,
                        SubLocality = source.SubLocality,
                        SubThoroughfare = source.SubThoroughfare,
                        Thoroughfare = source.Thoroughfare
                    }) ?? Enumerable.Empty<Xamarin.Essentials.Placemark>();
                }
            }
            catch (Exception ex)
            {
                // Network state picks the log level: with internet the exception is logged as a
                // warning, and without it only an info line without the exception is written.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    Log.Warning(ex, "Couldn't get placemarks for coordinates");
                else
                    Log.Info("Couldn't get placemarks for coordinates - no internet access");
            }

            return Enumerable.Empty<Xamarin.Essentials.Placemark>();
        }

        public async Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Location>> GetLocationsAsync(string address)
        {
            try
            {
                using (var geocoder = new AndroidLocation.Geocoder(Xamarin.Essentials.Platform.AppContext))
                {
                    var placemarks = await geocoder.GetFromLocationNameAsync(address, 10);
                    return placemarks?.Select(source => ToXfLocation(source)) ?? Enumerable.Empty<Xamarin.Essentials.Location>();
                }
            }
            catch (Exception ex)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    Log.Warning(ex, "Couldn't get location for address");
                else
                    Log.Info("Couldn't get location for address - no internet access");
            }

            return Enumerable.Empty<Xamarin.Essentials.Location>();
        }

        /// <summary>
        /// Copies only latitude and longitude; every other Location property stays at its default.
        /// </summary>
        public Xamarin.Essentials.Location ToXfLocation(AndroidLocation.Address source)
        {
            return new Xamarin.Essentials.Location
            {
                Latitude = source.Latitude,
                Longitude = source.Longitude
            };
        }
    }
}
