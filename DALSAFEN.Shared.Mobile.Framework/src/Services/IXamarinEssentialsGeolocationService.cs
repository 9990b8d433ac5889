/*
 * Puts Xamarin.Essentials location lookup behind an interface: the last known position, or a fresh
 * fix requested with either a full GeolocationRequest or just a timeout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface IXamarinEssentialsGeolocationService
    {
        Task<Location> GetLastKnownLocationAsync();
        Task<Location> GetLocationAsync(GeolocationRequest request);
        Task<Location> GetLocationAsync(TimeSpan requestTimeout);

        /// <summary>
        /// Takes both points as raw latitude and longitude doubles rather than Location objects,
        /// and returns miles.
        /// </summary>
        double GetDistanceInMiles(double location1_Latitude, double location1_Longitude, double location2_Latitude, double location2_Longitude);
    }
}
