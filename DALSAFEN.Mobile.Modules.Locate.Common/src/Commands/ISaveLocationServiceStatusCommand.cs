/*
 * Command carrying a sequence of location service status records to save in one call.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveLocationServiceStatusCommand : ICommand
    {
        IEnumerable<ILocationServiceStatus> LocationServiceStatuses { get; }
    }
}
