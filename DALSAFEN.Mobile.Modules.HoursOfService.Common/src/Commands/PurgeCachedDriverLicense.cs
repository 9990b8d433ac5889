using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes a license kept on the device once it is uploaded.
    /// </summary>
    public class PurgeCachedDriverLicense : ICommand
    {
        public IDriversLicense DriversLicense { get; set; }

        public PurgeCachedDriverLicense(IDriversLicense driversLicense)
        {
            DriversLicense = driversLicense;
        }
    }
}
