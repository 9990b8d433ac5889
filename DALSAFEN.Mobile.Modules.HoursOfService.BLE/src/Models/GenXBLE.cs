/*
 * Holds the UUID strings of the device's GATT services and their characteristics, nested so each
 * characteristic is named under its service. The serial service has TX and RX. The
 * hours-of-service service has general, ECM, GPS, VIN and cell network characteristics, and the
 * update service has a notification characteristic.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    public static class GenXBLE
    {
        public static class SerialService
        {
            /// <summary>
            /// Every UUID here shares the same trailing groups and differs only in its first group.
            /// </summary>
            public const string Id = "569a1101-b87f-490c-92cb-11ba5ea5167c";
            public static class Characteristics
            {
                public const string TX = "569a2000-b87f-490c-92cb-11ba5ea5167c";
                public const string RX = "569a2001-b87f-490c-92cb-11ba5ea5167c";
            }
        }

        public static class HoursOfService
        {
            public const string Id = "569a1104-b87f-490c-92cb-11ba5ea5167c";
            public static class Characteristics
            {
                public const string General = "569a4000-b87f-490c-92cb-11ba5ea5167c";
                public const string ECM = "569a4001-b87f-490c-92cb-11ba5ea5167c";
                public const string GPS = "569a4002-b87f-490c-92cb-11ba5ea5167c";
                public const string VIN = "569a4003-b87f-490c-92cb-11ba5ea5167c";
                public const string CellNetworkIdentification = "569a4004-b87f-490c-92cb-11ba5ea5167c";
            }
        }

        public static class HoursOfServiceUpdate
        {
            public const string Id = "569a1102-b87f-490c-92cb-11ba5ea5167c";
            public static class Characteristics
            {
                public const string Notification = "569a2002-b87f-490c-92cb-11ba5ea5167c";
            }
        }

    }
}
