using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The vehicle history (trips) of a driver.
    /// </summary>
    public class GetVehicleHistoryQuery : IQuery
    {
        public IDriver Driver { get; set; }

        public GetVehicleHistoryQuery(IDriver driver)
        {
            Driver = driver;
        }
    }
}
