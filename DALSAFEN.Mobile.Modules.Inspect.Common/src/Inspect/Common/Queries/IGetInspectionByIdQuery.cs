/*
 * Query for one inspection by its id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
	public interface IGetInspectionByIdQuery : IQuery
	{
		int InspectionId { get; }
	}
}
