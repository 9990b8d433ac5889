/*
 * Command carrying one inspection id and the ids of its components to save as unresolved.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface ISaveUnresolvedComponentsCommand : ICommand
    {
        int InspectionId { get; }
        List<int> ComponentIds { get; }
    }
}
