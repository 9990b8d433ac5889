/*
 * Query for one asset by its id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetAssetByIdQuery : IQuery
    {
        int AssetId { get; }
    }
}
