using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's claimed duty exceptions in a time range.
    /// </summary>
    public class GetClaimedShiftDutyExceptionsQuery : IQuery
    {
        public int OperatorId { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset Stop { get; set; }
    }
}
