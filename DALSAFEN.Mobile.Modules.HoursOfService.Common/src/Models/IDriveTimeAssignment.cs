using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A special type of IOfficeRequest that will not immediately go to the Office raw,
    /// but instead will go through this app, get added to the DriverLog, and then the Office
    /// will be informed about the result of that journey
    /// </summary>
    public interface IDriveTimeAssignment : IOfficeRequest, ISyncModel
    {
        /// <summary>
        /// Redeclares IsSynced with a setter, hiding the read-only ISyncModel member, so the sync
        /// state can be changed.
        /// </summary>
        bool IsSynced { get; set; }
        /// <summary>
        /// AddedEntries and DeletedEntries describe the change the assignment makes to the driver
        /// log when it is applied.
        /// </summary>
        IEnumerable<IDriverLogEntry> AddedEntries { get; }
        IEnumerable<IDriverLogEntry> DeletedEntries { get; }
        DateTimeOffset EndTime { get; }
    }
}
