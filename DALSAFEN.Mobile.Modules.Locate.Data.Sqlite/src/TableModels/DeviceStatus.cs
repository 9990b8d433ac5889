/*
 * Row type for the DeviceStatus table, holding one location fix plus battery level, user id and
 * moving state. It is also the base class for LocationServiceStatus.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels
{
    class DeviceStatus
    {
        /// <summary>
        /// SQLite assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int? BatteryPercent { get; set; }

        public int UserId { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public double? Heading { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double? Speed { get; set; }

        public double? VerticalAccuracy { get; set; }

        /// <summary>
        /// Holds the MovingState enum value as an integer.
        /// </summary>
        public int? Moving { get; set; }

        /// <summary>
        /// sqlite-net uses a parameterless constructor to create rows it reads.
        /// </summary>
        public DeviceStatus()
        {
        }
    }
}
