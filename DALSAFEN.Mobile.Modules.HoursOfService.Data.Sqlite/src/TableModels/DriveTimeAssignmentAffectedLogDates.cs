/*
 * Gives the inherited date columns their own table, named after this class.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriveTimeAssignmentAffectedLogDates : BaseAffectedLogDates
    {
    }
}
