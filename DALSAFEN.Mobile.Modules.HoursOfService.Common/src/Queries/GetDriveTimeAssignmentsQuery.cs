using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The drive time assignments of an operator.
    /// </summary>
    public class GetDriveTimeAssignmentsQuery : IQuery
    {
        public IDriver Operator { get; set; }
    }
}
