/*
 * Maps a SQLite table of driver's licenses keyed by an Id the caller supplies, so saving the same
 * Id twice targets one row. It adds a Created time that CachedDriversLicenseRecord lacks.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriversLicenseRecord : IDriversLicense
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int OperatorId { get; set; }
        public int TypeId { get; set; }
        public string Number { get; set; }
        public string State { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool IsCurrent { get; set; }
        public DateTime Created { get; set; }
    }
}
