using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The licenses of a driver.
    /// </summary>
    public class GetDriversLicensesQuery : IQuery
    {
        public IDriver Driver { get; set; }

        public GetDriversLicensesQuery(IDriver driver)
        {
            Driver = driver;
        }
    }
}
