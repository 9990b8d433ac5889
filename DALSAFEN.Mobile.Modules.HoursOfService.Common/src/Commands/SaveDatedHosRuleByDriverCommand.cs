using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Keeps a driver's rule set with the time it was read.
    /// </summary>
    public class SaveDatedHosRuleByDriverCommand : ICommand
    {
        public IDriver Driver { get; set; }
        public IHosRuleSetWithInspectionTemplateIds RuleSet { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
