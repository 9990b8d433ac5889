/*
 * Sync delta for assets: the ids to remove and the new items to add.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets
{
	public interface ISyncAssets<T>
	{
		IEnumerable<int> RemovedAssets { get; set; }
		IEnumerable<T> NewAssets { get; set; }
	}
}
