// Stand-in for Xamarin.Essentials.Geolocation: the position is the one the device host gives (null until given).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) : this(latitude, longitude, DateTimeOffset.UtcNow) { }
        public Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public bool IsFromMockProvider { get; set; }

        /// <summary>Great-circle (haversine) distance between two positions.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            const double earthRadiusKilometers = 6371.0;
            double Radians(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Radians(locationEnd.Latitude - locationStart.Latitude);
            var dLon = Radians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Radians(locationStart.Latitude)) * Math.Cos(Radians(locationEnd.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var kilometers = earthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers * 0.621371 : kilometers;
        }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) : this(accuracy) => Timeout = timeout;

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;
    }

    public static class Geolocation
    {
        /// <summary>The device's position, set by the host.</summary>
        public static Location HostLocation { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Copy());
        public static Task<Location> GetLocationAsync() => Task.FromResult(Copy());
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Copy());
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Copy());

        private static Location Copy()
        {
            var l = HostLocation;
            if (l == null)
                return null;
            return new Location(l.Latitude, l.Longitude, DateTimeOffset.UtcNow) { Altitude = l.Altitude, Accuracy = l.Accuracy, Speed = l.Speed, Course = l.Course };
        }
    }
}
