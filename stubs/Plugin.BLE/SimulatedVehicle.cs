// Part of the Plugin.BLE stand-in: the vehicle's telematics gateway as a Bluetooth LE device, for the host to
// offer. It reports ignition (general characteristic) and engine data (ECM characteristic: speed, odometer,
// engine hours) in the gateway's byte layout on its hours-of-service service.
using System;

namespace Plugin.BLE
{
    public class SimulatedVehicle : SimulatedDevice
    {
        public static readonly Guid HoursOfServiceService = Guid.Parse("569a1104-b87f-490c-92cb-11ba5ea5167c");
        public static readonly Guid GeneralCharacteristic = Guid.Parse("569a4000-b87f-490c-92cb-11ba5ea5167c");
        public static readonly Guid EcmCharacteristic = Guid.Parse("569a4001-b87f-490c-92cb-11ba5ea5167c");

        private bool _ignitionOn;
        private uint _lastIgnitionEvent = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <param name="name">The advertised name, e.g. "GENX_" and the gateway's serial number.</param>
        public SimulatedVehicle(string name) : base(name)
        {
            AddService(HoursOfServiceService, GeneralCharacteristic, EcmCharacteristic,
                Guid.Parse("569a4002-b87f-490c-92cb-11ba5ea5167c"), Guid.Parse("569a4003-b87f-490c-92cb-11ba5ea5167c"),
                Guid.Parse("569a4004-b87f-490c-92cb-11ba5ea5167c"));
        }

        /// <summary>Odometer in km (hundredths kept).</summary>
        public double OdometerKm { get; set; } = 1000;

        public int EngineMinutes { get; set; } = 600;

        public void SetIgnition(bool on)
        {
            _ignitionOn = on;
            _lastIgnitionEvent = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var data = new byte[20];
            data[0] = (byte)(on ? 0x80 : 0);
            BitConverter.GetBytes(_lastIgnitionEvent).CopyTo(data, 3);
            BitConverter.GetBytes((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds()).CopyTo(data, 16);
            SetValue(HoursOfServiceService, GeneralCharacteristic, data);
        }

        /// <summary>Reports an engine reading at the given speed (km/h, 0-255).</summary>
        public void SetSpeed(int kilometersPerHour)
        {
            var data = new byte[20];
            data[0] = (byte)Math.Max(0, Math.Min(255, kilometersPerHour));
            var odometer = (uint)Math.Round(OdometerKm * 100);
            BitConverter.GetBytes(odometer).CopyTo(data, 1);
            BitConverter.GetBytes(odometer).CopyTo(data, 5);
            data[9] = 0;
            BitConverter.GetBytes((ushort)(kilometersPerHour > 0 || _ignitionOn ? 1200 : 0)).CopyTo(data, 10);
            BitConverter.GetBytes(EngineMinutes).CopyTo(data, 12);
            BitConverter.GetBytes(_lastIgnitionEvent).CopyTo(data, 16);
            SetValue(HoursOfServiceService, EcmCharacteristic, data);
        }
    }
}
