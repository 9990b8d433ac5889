/*
 * Parses one cell-network identification record from a BLE characteristic value. Trailing zero
 * bytes are cut off, the first two bytes become Key, and any bytes after them are decoded as UTF-8
 * into Value. Errors are logged rather than thrown.
 */
using System;
using System.Text;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    class CellNetworkIdentificationCharacteristicData
    {
        public enum Identification : short
        {
            ICCIDpart1 = 0,
            ICCIDpart2 = 1,
            IMEIorESN = 2,
            PhoneNo = 3
        }

        public Identification Key { get; set; }

        public string Value { get; set; }

        public static CellNetworkIdentificationCharacteristicData FromBytes(byte[] data)
        {
            CellNetworkIdentificationCharacteristicData results = new CellNetworkIdentificationCharacteristicData();
            try
            {
                data = TrimEnd(data);
                if (data != null && data.Length > 1)
                {
                    results.Key = (Identification)BitConverter.ToInt16(data, 0);
                    // Example on a little-endian device: {2,0,0x31,0x32,0,0} trims to four bytes,
                    // giving Key IMEIorESN and Value "12". Fewer than two bytes left gives Key
                    // ICCIDpart1 (the default) and a null Value.
                    if (data.Length > 2)
                    {
                        results.Value = Encoding.UTF8.GetString(data, 2, data.Length - 2);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"CellNetworkIdentificationCharacteristicData.FromBytes");
            }
            return results;
        }

        static byte[] TrimEnd(byte[] array)
        {
            try
            {
                // An all-zero array gives -1 and so resizes to empty, while a null array throws
                // here and is returned as null after logging.
                int lastIndex = Array.FindLastIndex(array, b => b != 0);
                Array.Resize(ref array, lastIndex + 1);
            }
            catch (Exception e)
            {
                Log.Error(e, $"CellNetworkIdentificationCharacteristicData.TrimEnd");
            }
            return array;
        }
    }
}
