/*
 * Syncs driver log entries and purges their history, and can start listening for changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    public interface IDriverLogEntrySyncService : IDataSyncService<IDriverLogEntry>, IPurgeHistoryService
    {
        void StartListeningForChanges();
        /// <summary>
        /// Uploads only the entries with these ids; the bool reports the outcome.
        /// </summary>
        Task<bool> UploadEntriesById(IEnumerable<Guid> entryIds);
    }
}
