/*
 * Asset operations: load all assets, refresh one by id, and select one; all are asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets
{
    public interface IAssetService
    {
        Task<IEnumerable<IAsset>> GetAllAssetsAsync();
        Task<IAsset> RefreshAssetAsync(int assetId);
        Task SelectAssetAsync(IAsset asset);
    }
}
