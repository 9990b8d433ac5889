using System;
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.DomainModels
{
    /// <remarks>
    /// This class is internal by convention and is not explcitly
    /// marked as internal so it can be exposed via InternalsVisibleToAssembly
    /// to the tests assembly.  Change this back when this behavior can be resolved.
    /// </remarks>
    class DomainDriveTimeAssignment : IDriveTimeAssignment
    {
        /// <summary>
        /// The concrete lists are what gets set; the interface views below return the same
        /// instances without copying them.
        /// </summary>
        public IEnumerable<DomainDriverLogEntry> DomainAddedEntries { get; set; }

        /// <summary>
        /// Returns null when DomainAddedEntries is null, so callers need to check before
        /// enumerating.
        /// </summary>
        public IEnumerable<IDriverLogEntry> AddedEntries => this.DomainAddedEntries;

        public IEnumerable<DomainDriverLogEntry> DomainDeletedEntries { get; set; }

        public IEnumerable<IDriverLogEntry> DeletedEntries => DomainDeletedEntries;

        /// <summary>
        /// Shows whether the assignment has reached the server.
        /// </summary>
        public bool IsSynced { get; set; }

        /// <summary>
        /// Unique identifier for this drive time assignment event.
        /// </summary>
        public int Id { get; set; }

        public DateTimeOffset? RequestedOn { get; set; }

        public string RequestedBy { get; set; }

        public DateTimeOffset? LogStartedOn { get; set; }

        public DateTimeOffset? ReceivedOn { get; set; }

        public DateTimeOffset? AcknowledgedOn { get; set; }

        public DateTimeOffset? ApprovedOn { get; set; }

        public DateTimeOffset? RejectedOn { get; set; }

        public int OperatorId { get; set; }

        /// <summary>
        /// Entries may be null, as in the other office request types.
        /// </summary>
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }

        /// <summary>
        /// Timestamp in UTC indicating when the drive time was ended.
        /// Or, if not currently ended, a guesstimated timestamp assuming the driver ends now.
        /// </summary>
        public DateTimeOffset EndTime { get; set; }
    }
}
