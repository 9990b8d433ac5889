/*
 * Turns a raw ECM characteristic payload into an engine reading, converting kilometre values to
 * miles and rounding each value as its property is stored. FromBytes reads fixed byte offsets and
 * stamps the reading with the phone's current UTC time. On bad input it logs instead of throwing
 * and returns whatever it filled before the failure.
 */
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    internal class EcmCharacteristicData : IEngineControlModuleReading
    {
        // values from the characteristic
        private float _speed;
        public float Speed
        {
            get => _speed;
            // round to two decimal places
            private set => _speed = (float)Math.Round(value, 2);
        }
        /// <summary>
        /// Total Engine Distance form ground sampling
        /// </summary>
        private decimal? _engineOdometer;
        public decimal? EngineOdometer
        {
            get => _engineOdometer;
            private set => _engineOdometer = Round(value);
        }
        /// <summary>
        /// Total Vehicle Distance from GPS data
        /// </summary>
        private decimal? _derivedOdometer;
        public decimal? DerivedOdometer
        {
            get => _derivedOdometer;
            private set => _derivedOdometer = Round(value);
        }
        public UInt16 RPM { get; private set; }
        private decimal? _totalHours;
        public decimal? TotalEngineHours
        {
            get => _totalHours;
            set => _totalHours = Round(value);
        }
        public ECM_ConnectionStatus Status { get; private set; }
        public DateTimeOffset LastIgnitionEventTime { get; private set; }

        // values not from the characteristic
        public DateTimeOffset Timestamp { get; private set; }

        private const double _kmToMiles = 0.62137119224;

        /// <summary>
        /// Offsets are: byte 0 speed, 1-4 engine odometer and 5-8 derived odometer in hundredths of
        /// a kilometre, 9 status, 10-11 RPM, 12-15 engine minutes, and 16-19 ignition time in Unix
        /// seconds. A payload under 20 bytes throws at the first read past its end. That field and
        /// every later one, including Timestamp and both odometers, then keep their defaults.
        /// </summary>
        public static EcmCharacteristicData FromBytes(byte[] data)
        {
            EcmCharacteristicData toReturn = new EcmCharacteristicData();


            try
            {
                // A raw 100 becomes 62.137…, which the setter rounds to 62.14.
                toReturn.Speed = (float)(data[0] * _kmToMiles);
                toReturn.Status = (ECM_ConnectionStatus)data[9];
                toReturn.RPM = BitConverter.ToUInt16(data, 10);
                // Converts minutes to hours at one decimal: raw 125 gives 2.083…, stored as 2.1,
                // and the setter's two-place rounding leaves it unchanged.
                toReturn.TotalEngineHours = (decimal)Math.Round(BitConverter.ToInt32(data, 12) / 60d, 1);
                toReturn.LastIgnitionEventTime = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToUInt32(data, 16));
                toReturn.Timestamp = DateTimeOffset.UtcNow;
                // A raw 160934 is 1609.34 km, about 999.9975 miles, which is stored as 1000.00.
                toReturn.EngineOdometer = (decimal)(BitConverter.ToUInt32(data, 1) / 100d * _kmToMiles);
                toReturn.DerivedOdometer = (decimal)(BitConverter.ToUInt32(data, 5) / 100d * _kmToMiles);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(EcmCharacteristicData) + "." + nameof(FromBytes));
            }
            return toReturn;
        }

        private decimal? Round(decimal? value)
        {
            return value.HasValue ? Math.Round(value.Value, 2) : (decimal?)null;
        }

        /// <summary>
        /// Any byte casts without error, and 3 or any value above 4 maps to no named member.
        /// </summary>
        internal enum ECM_ConnectionStatus : byte
        {
            OK,
            Disconnected,
            Error,
            NoSupport = 4
        }
    }
}
