/*
 * Maps a SQLite table of driver log edit requests keyed by an Id the caller supplies. Each request
 * time is nullable, and the old and new shipping numbers are stored side by side.
 */
using SQLite;
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class DriverLogEditRequestRecord : ISyncModel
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
        public string OldShippingNumber { get; set; }
        public string NewShippingNumber { get; set; }

        /// <summary>
        /// Not a column, so it is null after a load and dropped on save.
        /// </summary>
        [Ignore]
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
    }
}
