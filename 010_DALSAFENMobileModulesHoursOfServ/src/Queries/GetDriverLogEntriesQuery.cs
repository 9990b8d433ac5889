using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's log entries in a time range; inactive and certification entries only when asked for.
    /// </summary>
    public class GetDriverLogEntriesQuery : IQuery
    {
        public int OperatorId { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset Stop { get; set; }
        public bool IncludeInactiveEntries { get; set; }
        public bool IncludeCertificationEvents { get; set; }
    }
}
