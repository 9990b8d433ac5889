/*
 * Maps a SQLite table of a driver's vehicle periods under an auto-incremented Id, with a separate
 * Guid MobileId column. EndDateTime is nullable, so a row can hold a start time without an end,
 * and IsSynced is stored on each row.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class VehicleHistoryRecord : IVehicleHistoryEntry
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AssetId { get; set; }
        public int? TrailerId { get; set; }
        public string TrailerName { get; set; }
        public DateTimeOffset StartDateTime { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }
        public bool IsBluetooth { get; set; }
        public int DriverId { get; set; }
        public Guid MobileId { get; set; }
        public bool IsSynced { get; set; }
    }
}
