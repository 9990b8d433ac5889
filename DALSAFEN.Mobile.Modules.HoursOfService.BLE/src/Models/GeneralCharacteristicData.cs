/*
 * Decodes the general characteristic payload. Byte 0 is a bit field of four switches and ignition,
 * bytes 3-6 hold the last ignition event, and bytes 16-19 hold the device's current time, both
 * times as Unix seconds. Unlike the ECM and GPS parsers, a decoding failure is logged and the
 * method returns null instead of a partial object.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    internal class GeneralCharacteristicData
    {
        internal InputStateByte InputState { get; set; }
        public DateTimeOffset CurrentTime { get; set; }
        public DateTimeOffset LastIgnitionEventTime { get; set; }
        /// <summary>
        /// Reads false when InputState is null, as it is on a freshly constructed instance.
        /// </summary>
        public bool IgnitionOn => InputState?.IgnitionOn ?? false;

        public static GeneralCharacteristicData FromBytes(byte[] data)
        {
            GeneralCharacteristicData toReturn = new GeneralCharacteristicData();
            try
            {
                toReturn.InputState = new InputStateByte(data[0]);
                toReturn.LastIgnitionEventTime = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToUInt32(data, 3));
                toReturn.CurrentTime = DateTimeOffset.FromUnixTimeSeconds(BitConverter.ToUInt32(data, 16));
                return toReturn;
            }
            catch (Exception e)
            {
                Shared.Mobile.Framework.Services.Log.Error(e, nameof(GeneralCharacteristicData) + "." + nameof(FromBytes));
            }
            return null;
        }

        /// <summary>
        /// The protected indexer masks data with 2 to the power bitIndex, so bit 0 is the least
        /// significant. For a byte of 0x81, Switch1 and IgnitionOn are true and the rest are false.
        /// </summary>
        internal abstract class BitField
        {
            protected byte data;
            // Every hardware engineer anywhere, knows that the bits are numbered starting at 0 on the right and going up to 7 on the left.
            // I mean, what other way makes any sense, right?
            protected bool this[int bitIndex] => Convert.ToBoolean((byte)Math.Pow(2, bitIndex) & data);
        }

        internal class InputStateByte : BitField
        {
            public InputStateByte(byte data)
            {
                this.data = data;
            }

            public bool Switch1 => this[0];
            public bool Switch2 => this[1];
            public bool Switch3 => this[2];
            public bool Switch4 => this[3];
            public bool IgnitionOn => this[7];
            bool Bit4 => this[4];
            bool Bit5 => this[5];
            bool Bit6 => this[6];
        }
    }
}
