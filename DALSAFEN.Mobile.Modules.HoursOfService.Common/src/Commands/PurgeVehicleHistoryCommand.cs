using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes trips older than a time.
    /// </summary>
    public class PurgeVehicleHistoryCommand : ICommand
    {
        public DateTimeOffset PurgeHistoryOlderThan { get; set; }
    }
}
