/*
 * Downloads inspection history, either for all assets or for one given asset.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Downloaders
{
    public interface IInspectionDownloader
    {
        Task DownloadAssetInspectionHistory();
        Task DownloadSingleAssetHistory(IAsset asset);
    }
}
