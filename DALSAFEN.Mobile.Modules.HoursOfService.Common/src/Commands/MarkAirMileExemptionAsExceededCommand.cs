using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Records that an operator exceeded the air-mile exemption.
    /// </summary>
    public class MarkAirMileExemptionAsExceededCommand : ICommand
    {
        public DateTimeOffset ExceededOn { get; set; }
        public IDriver Operator { get; set; }

        public MarkAirMileExemptionAsExceededCommand(DateTimeOffset exceededOn, IDriver driver)
        {
            ExceededOn = exceededOn;
            Operator = driver;
        }
    }
}
