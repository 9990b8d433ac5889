using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes a driver's rule sets.
    /// </summary>
    public class PurgeDatedHosRuleByDriverCommand : ICommand
    {
        public IDriver Driver { get; set; }
    }
}
