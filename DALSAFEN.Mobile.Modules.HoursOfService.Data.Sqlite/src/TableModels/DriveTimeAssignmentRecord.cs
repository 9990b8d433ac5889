/*
 * Maps a SQLite table of drive time assignments keyed by an Id the caller supplies. The three
 * [Ignore] collections are not columns: they are null on a loaded record until filled separately,
 * and anything set in them is dropped on save.
 */
using SQLite;
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriveTimeAssignmentRecord : IDriveTimeAssignment, IOfficeRequest, IAffectsMultipleLogDates, ISyncModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public DateTimeOffset? RequestedOn { get; set; }
        public string RequestedBy { get; set; }
        public DateTimeOffset? LogStartedOn { get; set; }
        public DateTimeOffset? ReceivedOn { get; set; }
        public DateTimeOffset? AcknowledgedOn { get; set; }
        public DateTimeOffset? ApprovedOn { get; set; }
        public DateTimeOffset? RejectedOn { get; set; }
        public int OperatorId { get; set; }
        public bool IsSynced { get; set; }
        /// <summary>
        /// Not nullable, unlike the other times in this record.
        /// </summary>
        public DateTimeOffset EndTime { get; set; }
        [Ignore]
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
        [Ignore]
        public IEnumerable<IDriverLogEntry> AddedEntries { get; set; }
        [Ignore]
        public IEnumerable<IDriverLogEntry> DeletedEntries { get; set; }
    }
}
