// Stand-in for Android.Bluetooth.BluetoothAdapter and Android.Locations (Mono.Android): the phone's Bluetooth radio
// (switched by the app or the device host) and its location system. This phone has no geocoding backend, so the
// Geocoder finds no addresses.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; set; } = true;

        public bool Enable()
        {
            IsEnabled = true;
            return true;
        }

        public bool Disable()
        {
            IsEnabled = false;
            return true;
        }
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string ModeChangedAction = "android.location.MODE_CHANGED";
    }

    public class Address
    {
        public string AdminArea { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string SubAdminArea { get; set; }
        public string SubLocality { get; set; }
        public string SubThoroughfare { get; set; }
        public string Thoroughfare { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Geocoder : IDisposable
    {
        public Geocoder(Android.Content.Context context) { }

        public static bool IsPresent => false;

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults)
            => Task.FromResult<IList<Address>>(new List<Address>());

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults)
            => Task.FromResult<IList<Address>>(new List<Address>());

        public void Dispose() { }
    }
}
