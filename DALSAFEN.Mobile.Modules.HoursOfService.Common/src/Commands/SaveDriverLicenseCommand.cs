using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves a driver's license.
    /// </summary>
    public class SaveDriverLicenseCommand : ICommand
    {
        public IDriver Driver { get; set; }
        public IHasDisplayNameAndId DriverLicenseType { get; set; }
        public IHasDisplayNameAndId IssuingState { get; set; }
        public string DriversLicenseNumber { get; set; }
        public DateTime Expiration { get; set; }
    }
}
