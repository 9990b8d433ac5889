using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Keeps the list of license types.
    /// </summary>
    public class SaveDriverLicenseTypesCacheCommand : ICommand
    {
        public IEnumerable<IHasDisplayNameAndId> DriverLicenseTypes { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
