using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's duty days in a date range.
    /// </summary>
    public class GetDutyDaysQuery : IQuery
    {
        public int OperatorId { get; set; }
        public DateTimeOffset LogDateStartingOn { get; set; }
        public DateTimeOffset LogDateEndingOn { get; set; }

        public GetDutyDaysQuery()
        {
        }

        public GetDutyDaysQuery(int operatorId, DateTimeOffset logDateStartingOn, DateTimeOffset logDateEndingOn)
        {
            OperatorId = operatorId;
            LogDateStartingOn = logDateStartingOn;
            LogDateEndingOn = logDateEndingOn;
        }
    }
}
