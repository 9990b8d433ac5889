/*
 * A syncable driver log entry with a settable flag for whether it can be edited.
 */
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface ILocalDriverLogEntry : IDriverLogEntry, ISyncModel
    {
        bool CanEdit { get; set; }
    }
}
