/*
 * Query for the unverified inspection of one asset and template.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
	public interface IGetUnverifiedInspectionQuery : IQuery
	{
		int AssetId { get; }
		int FormTemplateId { get; }
	}
}
