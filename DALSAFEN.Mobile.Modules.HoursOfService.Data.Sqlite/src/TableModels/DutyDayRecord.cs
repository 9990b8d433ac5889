/*
 * Maps a SQLite table of duty days under an auto-incremented LocalId. Id is a plain column, so
 * several rows may hold the same Id value.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DutyDayRecord : IDutyDay
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public int Id { get; set; }
        public int OperatorId { get; set; }
        public DateTimeOffset? CertifiedOn { get; set; }
        public string ShippingNumber { get; set; }
        public DateTimeOffset DayStart { get; set; }
        public bool IsSynced { get; set; }
    }
}
