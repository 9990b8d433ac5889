/*
 * Decodes the GPS characteristic payload into a location, turning packed coordinates into decimal
 * degrees, altitude into feet and speed into miles per hour. FromBytes logs any decoding exception
 * and still returns the object, so fields after the failing read keep their defaults.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    internal class GpsCharacteristicData : ILocation
    {
        private const double MetersToFeet = 3.28084;
        private const double KilometersPerHour_to_MilesPerHour = 0.621371;
        /// <summary>
        /// Several members are single bits, but Sleep and NoInfo are not. A status byte that
        /// matches no member casts to an unnamed value.
        /// </summary>
        public enum GPS_Status : byte
        {
            InFix = 0,
            NoResp,
            Open,
            Short = 4,
            NoTrack = 8,
            NoFix = 16,
            NoTime = 32,
            Jammed = 64,
            Sleep = 120,
            NoInfo = 248
        }

        public double? Altitude { get; set; }
        public double? Heading { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public double? Speed { get; set; }
        public GPS_Status Status { get; set; }
        public double DerivedOdometerMeters { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Speed is in miles per hour. A null Speed compares false, so this yields Stationary and
        /// never null.
        /// </summary>
        public MovingState? Moving => Speed > 1.0 ? MovingState.Moving : MovingState.Stationary;
        public double? Accuracy => null;
        public double? VerticalAccuracy => null;

        public static GpsCharacteristicData FromBytes(byte[] data)
        {
            GpsCharacteristicData toReturn = new GpsCharacteristicData();
            // Offsets are 0-3 latitude, 4-7 longitude, 8 altitude, 9 speed, 10 heading, 11 status,
            // 12-15 time and 16-19 odometer, so a full payload is 20 bytes. Since altitude and
            // heading are single bytes, altitude reaches at most 10.2 m (about 33.5 ft) and
            // heading at most 127.5 degrees.
            try
            {
                // Decimal Degrees = coordinate * 1000 / 3600
                // Latitude is from -90 to 90. Longitude is from -180 to 180.
                toReturn.Latitude = BitConverter.ToInt32(data, 0) / 1000.0 / 3600.0;
                // A raw 162000000 gives 162000000 / 1000 / 3600 = 45.0 degrees.
                toReturn.Longitude = BitConverter.ToInt32(data, 4) / 1000.0 / 3600.0;

                // Elevation coded in 0.04 Meter units
                toReturn.Altitude = (data[8] / 25.0) * MetersToFeet;

                // Byte field is in KMS
                toReturn.Speed = data[9] * KilometersPerHour_to_MilesPerHour;

                // Units in Degrees, coded to 0.5 degrees
                toReturn.Heading = data[10] / 2.0;

                // GPS i/o conidtion
                toReturn.Status = (GPS_Status)Convert.ToInt32(data[11]);

                // Timestamp is in UTC epoch time (number of seconds since Jan 1 1970)
                toReturn.Timestamp = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToInt32(data, 12));

                //Distance traveled since installation in meeters
                toReturn.DerivedOdometerMeters = BitConverter.ToInt32(data, 16);
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GpsCharacteristicData) + "." + nameof(FromBytes));
            }

            return toReturn;
        }
    }
}
