/*
 * Adapts Xamarin.Essentials geolocation to IXamarinEssentialsGeolocationService so callers depend
 * on the interface; each method forwards to the static Geolocation or Location API without state,
 * caching or error handling.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Services;

using Xamarin.Essentials;

#endregion

namespace DALSAFEN.Mobile.Modules.Locate.App.Services
{
    class XE_GeolocationServiceWrapper : IXamarinEssentialsGeolocationService
    {
        public double GetDistanceInMiles(double location1_Latitude, double location1_Longitude, double location2_Latitude, double location2_Longitude)
        {
            var l1 = new Location(location1_Latitude, location1_Longitude);
            var l2 = new Location(location2_Latitude, location2_Longitude);

            // Distance comes from Xamarin.Essentials; identical coordinates give 0.
            return Location.CalculateDistance(l1, l2, DistanceUnits.Miles);
        }

        public Task<Location> GetLastKnownLocationAsync()
        {
            // Reads the cached platform fix, which can be null.
            return Geolocation.GetLastKnownLocationAsync();
        }

        public Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Geolocation.GetLocationAsync(request);
        }

        public Task<Location> GetLocationAsync(TimeSpan requestTimeout)
        {
            // Accuracy is fixed at the default, so callers choose only the timeout.
            var request = new GeolocationRequest(GeolocationAccuracy.Default, requestTimeout);
            return Geolocation.GetLocationAsync(request);
        }
    }
}
