/*
 * Query for the details of one inspection.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetInspectionDetailsQuery: IQuery
    {
        int InspectionId { get; set; }
    }
}
