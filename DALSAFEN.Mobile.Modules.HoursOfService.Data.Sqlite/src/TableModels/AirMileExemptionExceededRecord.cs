/*
 * Maps a SQLite table whose rows each pair a timestamp with an operator id under an
 * auto-incremented integer key.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class AirMileExemptionExceededRecord
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public int OperatorId {  get; set; }
    }
}
