#region Using Directives

using System;
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Services;

using LoccAcc = Xamarin.Essentials.GeolocationAccuracy;
using LocReq = Xamarin.Essentials.GeolocationRequest;
using LocDistUnit = Xamarin.Essentials.DistanceUnits;
using LocTuple = Xamarin.Essentials.Location;
using LocGeo = Xamarin.Essentials.Geolocation;

#endregion

namespace DALSAFEN.Mobile.Modules.Locate.App.Services
{
    /// <summary>
    /// Wraps the static Xamarin.Essentials geolocation API behind an interface so callers can
    /// substitute it.
    /// </summary>
    class XE_GeolocationServiceWrapper : IXamarinEssentialsGeolocationService
    {
        public double GetDistanceInMiles(double location1_Latitude, double location1_Longitude, double location2_Latitude, double location2_Longitude)
        {
            var l1 = new LocTuple(location1_Latitude, location1_Longitude);
            var l2 = new LocTuple(location2_Latitude, location2_Longitude);

            // Xamarin.Essentials computes great-circle distance; inputs are decimal degrees and
            // the result is in miles.
            return LocTuple.CalculateDistance(l1, l2, LocDistUnit.Miles);
        }

        public Task<LocTuple> GetLastKnownLocationAsync()
        {
            // May complete with null when the device has no cached position.
            return LocGeo.GetLastKnownLocationAsync();
        }

        public Task<LocTuple> GetLocationAsync(LocReq request)
        {
            return LocGeo.GetLocationAsync(request);
        }

        public Task<LocTuple> GetLocationAsync(TimeSpan requestTimeout)
        {
            // Uses default accuracy; the timeout bounds how long the platform waits for a fix.
            var request = new LocReq(LoccAcc.Default, requestTimeout);
            return LocGeo.GetLocationAsync(request);
        }
    }
}
