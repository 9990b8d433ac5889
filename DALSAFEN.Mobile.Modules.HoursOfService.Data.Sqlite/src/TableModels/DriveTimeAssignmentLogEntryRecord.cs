/*
 * Stores every log entry column under the inherited EntryId key, plus two extra integer columns.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriveTimeAssignmentLogEntryRecord : DriverLogEntryRecord
    {
        public int? Id { get; set; }
        public int ParentAssignmentId { get; set; }
    }
}
