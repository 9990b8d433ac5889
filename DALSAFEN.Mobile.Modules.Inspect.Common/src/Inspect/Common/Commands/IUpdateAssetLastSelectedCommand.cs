/*
 * Command carrying the asset that was just selected, for last-selected bookkeeping.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Commands
{
    public interface IUpdateAssetLastSelectedCommand : ICommand
    {
        IAsset SelectedAsset { get; }
    }
}
