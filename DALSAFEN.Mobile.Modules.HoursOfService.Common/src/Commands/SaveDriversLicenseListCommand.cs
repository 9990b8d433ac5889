using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves the licenses read from the server.
    /// </summary>
    public class SaveDriversLicenseListCommand : ICommand
    {
        public IEnumerable<IDriversLicense> DriversLicenses { get; set; }

        public SaveDriversLicenseListCommand(IEnumerable<IDriversLicense> driversLicenses)
        {
            DriversLicenses = driversLicenses;
        }
    }
}
