using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The edits an operator made to the log.
    /// </summary>
    public class GetOperatorEditsByOperatorQuery : IQuery
    {
        public int OperatorId { get; set; }

        public GetOperatorEditsByOperatorQuery(int operatorId)
        {
            OperatorId = operatorId;
        }
    }
}
