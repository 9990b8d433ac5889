// Stand-in for Plugin.Geolocator (CrossGeolocator, IGeolocator): the phone has a location provider; whether location
// services are switched on is the device host's setting.
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static IGeolocator Current => Implementation;

        /// <summary>The phone's location switch, for the device host.</summary>
        public static GeolocatorImplementation Implementation { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled { get; set; } = true;
    }
}
