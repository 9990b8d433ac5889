/*
 * Maps a SQLite table of driver's licenses keyed by an auto-incremented Id, so one operator may
 * have several rows. Unlike DriversLicenseRecord, it stores TypeName and has no Created time.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class CachedDriversLicenseRecord : IDriversLicense
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OperatorId { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string Number { get; set; }
        public string State { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool IsCurrent { get; set; }
    }
}
