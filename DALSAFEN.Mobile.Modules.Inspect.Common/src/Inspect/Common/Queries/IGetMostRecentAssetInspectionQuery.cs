/*
 * Query for the latest inspection of one asset.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetMostRecentAssetInspectionQuery: IQuery
    {
        int AssetId { get; set; }
    }
}
