/*
 * Query for an asset's form templates, optionally without components.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
	public interface IGetFormTemplatesQuery : IQuery
	{
        int AssetId { get; }
		bool SkipComponents { get; }
	}
}
