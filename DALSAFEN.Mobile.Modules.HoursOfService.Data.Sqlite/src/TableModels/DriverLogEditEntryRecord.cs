/*
 * Maps a SQLite table of driver log entries tied to an edit request, with RecordId as the
 * auto-incremented key and a ChangeType stored on each row.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriverLogEditEntryRecord : DriverLogEntryRecord
    {
        [PrimaryKey, AutoIncrement]
        public int RecordId { get; set; }
        public int EditRequestId { get; set; }
        public Guid EntryId { get; set; }
        public DriverLogEditEntryChangeType ChangeType { get; set; }
    }
}
