/*
 * Maps a SQLite table of operator edits under an auto-incremented Id. Each of the four entry id
 * lists is kept in a single text column, in whatever form the code that writes it uses.
 */
using SQLite;
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class OperatorEditRecord
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OperatorId { get; set; }
        public Guid EditGroupId { get; set; }
        public int? DriverLogId { get; set; }
        public string ModifiedEntryIds { get; set; }
        public string DeletedEntryIds { get; set; }
        public string InsertedEntryIds { get; set; }
        public string OriginalEntryIds { get; set; }
    }
}
