using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The times an operator exceeded the air-mile exemption.
    /// </summary>
    public class GetAirMileExemptionExceededQuery : IQuery
    {
        public IDriver Operator { get; set; }

        public GetAirMileExemptionExceededQuery(IDriver driver)
        {
            Operator = driver;
        }
    }
}
