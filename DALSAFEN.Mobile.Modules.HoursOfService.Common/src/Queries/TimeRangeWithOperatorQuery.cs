using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// A time range of one operator's log.
    /// </summary>
    public class TimeRangeWithOperatorQuery : IQuery
    {
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset Stop { get; set; }
        public int OperatorId { get; set; }

        public TimeRangeWithOperatorQuery()
        {
        }

        public TimeRangeWithOperatorQuery(DateTimeOffset start, DateTimeOffset stop, int operatorId)
        {
            Start = start;
            Stop = stop;
            OperatorId = operatorId;
        }
    }
}
