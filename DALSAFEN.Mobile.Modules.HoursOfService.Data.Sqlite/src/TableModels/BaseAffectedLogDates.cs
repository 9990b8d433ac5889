/*
 * Shared shape for affected-log-date tables: each derived class maps to its own table with these
 * same three columns.
 */
using SQLite;
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class BaseAffectedLogDates
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ParentId { get; set; }
        public DateTimeOffset? AffectedLogDate { get; set; }
    }
}
