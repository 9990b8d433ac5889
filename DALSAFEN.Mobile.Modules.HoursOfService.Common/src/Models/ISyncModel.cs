/*
 * Read-only flag for whether a model has been synced.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface ISyncModel
    {
        bool IsSynced { get; }
    }
}
