using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The details of one operator.
    /// </summary>
    public class GetUserDetailsQuery : IQuery
    {
        public int OperatorId { get; set; }
    }
}
