/*
 * Command carrying a set of asset ids to remove from local storage.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IRemoveAssetsCommand: ICommand
    {
        IEnumerable<int> AssetIds { get; set; }
    }
}
