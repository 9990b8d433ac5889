using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes rule sets older than a time.
    /// </summary>
    public class PurgeDatedHosRuleByDateCommand : ICommand
    {
        public DateTimeOffset PurgeRulesOlderThan { get; set; }

        public PurgeDatedHosRuleByDateCommand(DateTimeOffset purgeRulesOlderThan)
        {
            PurgeRulesOlderThan = purgeRulesOlderThan;
        }
    }
}
