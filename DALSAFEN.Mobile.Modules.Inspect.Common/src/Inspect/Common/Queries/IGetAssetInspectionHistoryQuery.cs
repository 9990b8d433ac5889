/*
 * Query for an asset's inspection history from a start time, by local or core id.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Queries
{
    public interface IGetAssetInspectionHistoryQuery : IQuery
    {
        int? AssetId { get; set; }
        Guid? CoreAssetId { get; set; }
        DateTimeOffset StartingOn { get; set; }
    }
}
