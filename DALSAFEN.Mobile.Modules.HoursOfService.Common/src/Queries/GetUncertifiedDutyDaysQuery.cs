using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// An operator's uncertified duty days from a date on.
    /// </summary>
    public class GetUncertifiedDutyDaysQuery : IQuery
    {
        public int OperatorId { get; set; }
        public DateTime StartDate { get; set; }
    }
}
