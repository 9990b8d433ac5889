/*
 * Query for sync data about a set of asset ids.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
	public interface IGetSyncAssetsQuery : IQuery
	{
		IEnumerable<int> AssetIds { get; set; }
	}
}
