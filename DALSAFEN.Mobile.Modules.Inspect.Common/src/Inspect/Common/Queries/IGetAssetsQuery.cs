/*
 * Query for assets, optionally only recent ones.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetAssetsQuery: IQuery
    {
		bool RecentAssetsOnly { get; }
    }
}
