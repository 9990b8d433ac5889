/*
 * Uses the same columns as BaseAffectedLogDates, stored in a separate table named after this
 * class.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class UnassignedDriveTimeAffectedLogDates : BaseAffectedLogDates
    {

    }
}
