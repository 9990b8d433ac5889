/*
 * Query for one form template by its id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public class GetFormTemplateByIdQuery : IQuery
    {
        public int FormTemplateId { get; set; }
    }
}
