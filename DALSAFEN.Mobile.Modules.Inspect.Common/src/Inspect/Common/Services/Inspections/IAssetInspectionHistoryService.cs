/*
 * Declares access to an asset's past inspections: an async download that takes an integer asset id
 * and an optional Guid, plus reads by either kind of id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections
{
    public interface IAssetInspectionHistoryService
    {
        Task DownloadInspections(int assetId, Guid? coreAssetId = null);

        Task<IEnumerable<IInspection>> GetInspections(int assetId);
        Task<IEnumerable<IInspection>> GetInspections(Guid coreAssetId);
    }
}
