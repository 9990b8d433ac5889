using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's certification entries in a time range.
    /// </summary>
    public class GetCertificationEntriesQuery : IQuery
    {
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset Stop { get; set; }
        public int OperatorId { get; set; }
    }
}
