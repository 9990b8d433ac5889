using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The rule set of a driver.
    /// </summary>
    public class GetHosRuleByDriverQuery : IQuery
    {
        public IDriver Driver { get; set; }
    }
}
