/*
 * Syncs drive time assignments and purges their history, and can be told to start listening for
 * changes.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDriveTimeSyncService : IDataSyncService<IDriveTimeAssignment>, IPurgeHistoryService
    {
        void StartListeningForChanges();
    }
}
