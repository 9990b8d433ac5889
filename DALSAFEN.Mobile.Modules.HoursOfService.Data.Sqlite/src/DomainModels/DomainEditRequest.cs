/*
 * Carries one group of driver log edit entries as plain settable properties implementing
 * IDriverLogEditRequestGroup. Alongside the entries it holds shipping number changes, request and
 * review timestamps, and a sync flag.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels
{
    internal class DomainEditRequest : IDriverLogEditRequestGroup
    {
        public IEnumerable<IDriverLogEditEntry> Entries { get; set; }
        public string OldShippingNumber { get; set; }
        public string NewShippingNumber { get; set; }
        /// <summary>
        /// Nothing here ties this flag to the old and new numbers, so whoever fills the object must
        /// set all three consistently.
        /// </summary>
        public bool ShippingNumberChanged { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Nullable timestamps let a request exist before it is received, acknowledged, approved or
        /// rejected.
        /// </summary>
        public DateTimeOffset? RequestedOn { get; set; }
        public string RequestedBy { get; set; }
        public DateTimeOffset? LogStartedOn { get; set; }
        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }
        public DateTimeOffset? ReceivedOn { get; set; }
        public DateTimeOffset? AcknowledgedOn { get; set; }
        public DateTimeOffset? ApprovedOn { get; set; }
        public DateTimeOffset? RejectedOn { get; set; }
        public int OperatorId { get; set; }

        public bool IsSynced { get; set; }
    }
}
