// Stand-in for Xamarin.Essentials.Battery: a plain always-charged battery, energy saver off.
using System;

namespace Xamarin.Essentials
{
    public enum EnergySaverStatus
    {
        Unknown = 0,
        On = 1,
        Off = 2
    }

    public class EnergySaverStatusChangedEventArgs : EventArgs
    {
        public EnergySaverStatusChangedEventArgs(EnergySaverStatus energySaverStatus) => EnergySaverStatus = energySaverStatus;
        public EnergySaverStatus EnergySaverStatus { get; }
    }

    public static class Battery
    {
        public static double ChargeLevel { get; set; } = 1.0;
        public static EnergySaverStatus EnergySaverStatus { get; set; } = EnergySaverStatus.Off;
        public static event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged;
    }
}
