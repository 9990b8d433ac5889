using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The licenses of a driver kept on the device.
    /// </summary>
    public class GetCachedDriversLicenseQuery : IQuery
    {
        public int DriverId { get; set; }

        public GetCachedDriversLicenseQuery(int driverId)
        {
            DriverId = driverId;
        }
    }
}
