using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// One duty day, by its id or by the operator and a time within it.
    /// </summary>
    public class GetDutyDayQuery : IQuery
    {
        public int? Id { get; set; }
        public int OperatorId { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public GetDutyDayQuery(int operatorId, DateTimeOffset timestamp)
        {
            OperatorId = operatorId;
            Timestamp = timestamp;
        }

        public GetDutyDayQuery(int id)
        {
            Id = id;
        }
    }
}
