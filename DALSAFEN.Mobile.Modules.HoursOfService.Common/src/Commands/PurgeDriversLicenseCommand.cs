using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes an operator's licenses read longer ago than an age.
    /// </summary>
    public class PurgeDriversLicenseCommand : ICommand
    {
        public int OperatorId { get; set; }
        public DateTime PurgeDataOlderThan { get; set; }

        public PurgeDriversLicenseCommand(int operatorId, TimeSpan age)
        {
            OperatorId = operatorId;
            PurgeDataOlderThan = DateTime.Now.Subtract(age);
        }
    }
}
