using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes inspections older than a time.
    /// </summary>
    public class PurgeCompletedInspectionsCommand : ICommand
    {
        public DateTimeOffset PurgeInspectionsOlderThan { get; set; }

        public PurgeCompletedInspectionsCommand(DateTimeOffset purgeInspectionsOlderThan)
        {
            PurgeInspectionsOlderThan = purgeInspectionsOlderThan;
        }
    }
}
