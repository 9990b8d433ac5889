/*
 * Query for all inspection history of one asset under one template id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public class GetAllInspectionHistoryForAssetAndTemplateQuery : IQuery
    {
        public int AssetId { get; set; }
        public int TempalateId { get; set; }

    }
}
