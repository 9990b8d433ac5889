/*
 * Refreshes the device's local inspection data from the server. Both public methods first ask the
 * asset inspection history service to download history, either for every recent asset or for one
 * given asset. They then read the locally stored incomplete inspections and fetch fresh details
 * for each one online, using its server id. A fetched inspection is saved locally only when the
 * online call returned a result and was not flagged offline; otherwise the local copy is left
 * untouched. Every call is awaited in sequence, so an exception from any call ends the method and
 * skips the remaining items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Downloaders;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Downloaders
{
    public class InspectionDownloader : IInspectionDownloader
    {
        private readonly ILocalQueryHandler<IGetIncompleteInspectionsQuery, IEnumerable<IInspection>> _incompleteInspectionQueryHandler;
        private readonly ILocalCommandHandler<SaveEntityCommand<IInspection>> _localCommandHandler;
        private readonly IOnlineQueryHandler<IGetInspectionDetailsQuery, IInspection> _onlineQueryHandler;
        private readonly ILocalQueryHandler<IGetAssetsQuery, IEnumerable<IAsset>> _assetQueryHandler;
        private readonly IAssetInspectionHistoryService _assetInspectionHistoryService;
        
        public InspectionDownloader(ILocalQueryHandler<IGetIncompleteInspectionsQuery, IEnumerable<IInspection>> incompleteInspectionQueryHandler,
            ILocalCommandHandler<SaveEntityCommand<IInspection>> localCommandHandler,
            IOnlineQueryHandler<IGetInspectionDetailsQuery, IInspection> onlineQueryHandler,
            ILocalQueryHandler<IGetAssetsQuery, IEnumerable<IAsset>> assetQueryHandler,
            IAssetInspectionHistoryService assetInspectionHistoryService)
        {
            _incompleteInspectionQueryHandler = incompleteInspectionQueryHandler; 
            _localCommandHandler = localCommandHandler;
            _onlineQueryHandler = onlineQueryHandler;
            _assetQueryHandler = assetQueryHandler;
            _assetInspectionHistoryService = assetInspectionHistoryService;
        }

        public async Task DownloadAssetInspectionHistory()
        {
            // Asks the local store for recent assets only. Each asset then has its history
            // downloaded in turn, and null entries are skipped.
            var assets = await _assetQueryHandler.HandleAsync(new GetAssetsQuery() { RecentAssetsOnly = true });

            foreach (var asset in assets)
            {
                if (asset != null)
                    await _assetInspectionHistoryService.DownloadInspections(asset.Id);
            }

            // The detail refresh covers every locally incomplete inspection, not just those
            // belonging to the recent assets above.
            var inspections = await _incompleteInspectionQueryHandler.HandleAsync(new GetIncompleteInspectionsQuery());

            foreach (var inspection in inspections)
            {
                
                var getInspectionDetailsQuery = new GetInspectionDetailsQuery
                {
                    InspectionId = inspection.ServerInspectionId
                };

                var result = await _onlineQueryHandler.HandleAsync(getInspectionDetailsQuery);

                // Nothing is saved when the online call returned null, returned no inspection, or
                // reported it ran offline.
                if (result?.Result != null && !result.IsOffine)
                {
                    // The server copy takes the local record's Id. For example, a local inspection
                    // 12 with server id 345 is fetched as 345 and saved under 12, so the saved
                    // entity carries the local key instead of the server's.
                    result.Result.Id = inspection.Id;

                    var cmd = new SaveEntityCommand<IInspection>(result.Result, getInspectionDetailsQuery);

                    await _localCommandHandler.HandleAsync(cmd);
                }
            }
        }

        /// <summary>
        /// Does the same refresh as the method above but for a single asset: it downloads that
        /// asset's history, then refreshes only the incomplete inspections whose AssetId matches
        /// it.
        /// </summary>
        public async Task DownloadSingleAssetHistory(IAsset asset)
        {
            await _assetInspectionHistoryService.DownloadInspections(asset.Id);

            var inspections = await _incompleteInspectionQueryHandler.HandleAsync(new GetIncompleteInspectionsQuery());

            // Every incomplete inspection is loaded, then filtered in memory by AssetId.
            foreach (var inspection in inspections.Where(insp => insp.AssetId == asset.Id))
            {
                var getInspectionDetailsQuery = new GetInspectionDetailsQuery
                {
                    InspectionId = inspection.ServerInspectionId
                };

                var result = await _onlineQueryHandler.HandleAsync(getInspectionDetailsQuery);

                if (result?.Result != null && !result.IsOffine)
                {
                    result.Result.Id = inspection.Id;

                    var cmd = new SaveEntityCommand<IInspection>(result.Result, getInspectionDetailsQuery);

                    await _localCommandHandler.HandleAsync(cmd);
                }
            }
        }
        
        #region Nested Types

 
        /// <summary>
        /// Carries no criteria of its own, so any filtering is left entirely to the injected
        /// handler.
        /// </summary>
        private class GetIncompleteInspectionsQuery : IGetIncompleteInspectionsQuery
        {
            
        }

        private class GetAssetsQuery : IGetAssetsQuery
        {
            public bool RecentAssetsOnly
            {
                get;
                set;
            }

        }

        /// <summary>
        /// InspectionId holds the server-side id, not the local one.
        /// </summary>
        private class GetInspectionDetailsQuery : IGetInspectionDetailsQuery
        {
            public int InspectionId { get; set; }
        }

        #endregion
    }

}
