using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes a recorded air-mile exemption exceedance once uploaded.
    /// </summary>
    public class PurgeAirMileExemptionExceededCommand : ICommand
    {
        public DateTimeOffset ExceededOn { get; set; }
        public IDriver Operator { get; set; }

        public PurgeAirMileExemptionExceededCommand(DateTimeOffset exceededOn, IDriver driver)
        {
            ExceededOn = exceededOn;
            Operator = driver;
        }
    }
}
