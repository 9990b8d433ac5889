using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Keeps the list of states.
    /// </summary>
    public interface ISaveStateListCacheCommand : ICommand
    {
        IEnumerable<IHasDisplayNameAndId> StateList { get; }
        DateTimeOffset Timestamp { get; }
    }
}
