// Stand-in for Xamarin.Essentials.DeviceInfo: plain values of the simulated phone.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public static class DeviceInfo
    {
        public static string Model { get; set; } = "Headless";
        public static string Manufacturer { get; set; } = "Linux";
        public static string Name { get; set; } = Environment.MachineName;
        public static string VersionString { get; set; } = "11";
        public static Version Version => Version.TryParse(VersionString.Contains(".") ? VersionString : VersionString + ".0", out var v) ? v : new Version(0, 0);
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static DeviceType DeviceType { get; set; } = DeviceType.Virtual;
    }
}
