using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves an operator's duty days on the device.
    /// </summary>
    public class SaveDutyDaysCommand : ICommand
    {
        public IEnumerable<IDutyDay> DutyDays { get; set; }
        public int OperatorId { get; set; }
        public bool ContainsServerUpdate { get; set; }

        public SaveDutyDaysCommand(IEnumerable<IDutyDay> dutyDays, int operatorId, bool containsServerUpdate)
        {
            DutyDays = dutyDays;
            OperatorId = operatorId;
            ContainsServerUpdate = containsServerUpdate;
        }
    }
}
