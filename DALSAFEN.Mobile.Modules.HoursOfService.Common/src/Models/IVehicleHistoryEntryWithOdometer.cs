/*
 * A vehicle history entry with optional starting and ending odometer readings.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IVehicleHistoryEntryWithOdometer : IVehicleHistoryEntry, ISyncModel
    {
        decimal? StartingOdometer { get; }
        decimal? EndingOdometer { get; }
    }
}
