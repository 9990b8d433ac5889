/*
 * Stores and reads back the last used asset; the id is null when none is stored.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets
{
    public interface ILastUsedAssetService
    {
        Task<int?> GetLastUsedAssetIdAsync();

        Task SetLastUsedAsset(IAsset asset);
    }
}
