/*
 * Downloads an asset's recent inspection history from the server into local storage, and reads
 * stored history back with some checkpoints filtered out. DownloadInspections asks the online
 * handler for inspections from the last 15 days. It gives any inspection lacking a core asset id
 * the one passed in, then hands the result and the query to the local save handler, but only when
 * the online result is not marked offline. Both GetInspections overloads go through
 * GetInspectionsById, which reads the local store by one id and trims each component's
 * checkpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Inspections
{
    internal class AssetInspectionHistoryService : IAssetInspectionHistoryService
    {
        private ILocalQueryHandler<IGetMostRecentAssetInspectionQuery, DateTime> _mostRecentInspectionQueryHandler;
        private ILocalQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>> _localQueryHandler;
        private IOnlineQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>> _onlineQueryHandler;
        private ILocalCommandHandler<SaveEntityCommand<IEnumerable<IInspection>>> _localSaveHandler;

        public AssetInspectionHistoryService(ILocalQueryHandler<IGetMostRecentAssetInspectionQuery, DateTime> mostRecentInspectionQueryHandler,
            ILocalQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>> localQueryHandler,
            IOnlineQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>> onlineQueryHandler,
            ILocalCommandHandler<SaveEntityCommand<IEnumerable<IInspection>>> localSaveHandler)
        {
            _mostRecentInspectionQueryHandler = mostRecentInspectionQueryHandler;
            _localQueryHandler = localQueryHandler;
            _onlineQueryHandler = onlineQueryHandler;
            _localSaveHandler = localSaveHandler;
        }

        /// <summary>
        /// The 15-day window is counted back from the current UTC time. The DateTime converts
        /// implicitly to the DateTimeOffset property with a zero offset. If coreAssetId is left
        /// null, the downloaded inspections are saved unchanged.
        /// </summary>
        public async Task DownloadInspections(int assetId, Guid? coreAssetId = default(Guid?))
        {
            var query = new AssetInspectionHistoryQuery
            {
                AssetId = assetId,
                StartingOn = DateTime.UtcNow.AddDays(-15)
            };
            var result = await _onlineQueryHandler.HandleAsync(query);
            if (!result.IsOffine)
            {
                // Stamping runs only when at least one inspection came back and an id was
                // supplied. Inspections that already have a non-empty core asset id keep it.
                if (result.Result?.Any() == true && coreAssetId != null)
                {
                    // Set CoreAssetId on all pulled inspections if not already set
                    foreach (var inspection in result.Result)
                    {
                        if (inspection.CoreAssetId == null || inspection.CoreAssetId == Guid.Empty)
                        {
                            inspection.CoreAssetId = coreAssetId;
                        }
                    }
                }

                // The query goes into the command together with the result, so the save handler
                // receives the asset id and start date that the download used.
                var command = new SaveEntityCommand<IEnumerable<IInspection>>(result.Result, query);
                await _localSaveHandler.HandleAsync(command);
            }
        }

        public Task<IEnumerable<IInspection>> GetInspections(int assetId)
        {
            return GetInspectionsById(assetId: assetId);
        }

        public Task<IEnumerable<IInspection>> GetInspections(Guid coreAssetId)
        {
            return GetInspectionsById(coreAssetId: coreAssetId);
        }

        /// <summary>
        /// Each public overload sets exactly one of the two ids and leaves the other null.
        /// StartingOn keeps its default value here.
        /// </summary>
        private async Task<IEnumerable<IInspection>> GetInspectionsById(int? assetId = null, Guid? coreAssetId = null)
        {
            var query = new AssetInspectionHistoryQuery
            {
                AssetId = assetId,
                CoreAssetId = coreAssetId
            };
            var inspections = await _localQueryHandler.HandleAsync(query);

            // A null result or a null component list is treated as empty, so nothing throws. A
            // null result is still returned as null.
            foreach (var inspection in inspections ?? Enumerable.Empty<IInspection>())
            {
                foreach (var component in inspection.Components ?? Enumerable.Empty<IInspectionComponent>())
                {
                    // A checkpoint is kept if its value is non-blank, or if its TypeId is 1, 2 or
                    // 6 whatever its value. For example, TypeId 3 with value "  " is dropped, and
                    // TypeId 2 with a null value is kept. The assignment stores a deferred LINQ
                    // query that is re-evaluated on each enumeration. A null Checkpoints stays
                    // null.
                    component.Checkpoints = component.Checkpoints?.Where(x => !string.IsNullOrWhiteSpace(x.Value) || x.TypeId == 1 || x.TypeId == 2 || x.TypeId == 6);
                }
            }


            return inspections;
        }

        private class MostRecentAssetInspectionQuery : IGetMostRecentAssetInspectionQuery
        {
            public int AssetId { get; set; }
        }

        /// <summary>
        /// AssetId and CoreAssetId are nullable so that a lookup can be keyed by either one.
        /// </summary>
        private class AssetInspectionHistoryQuery : IGetAssetInspectionHistoryQuery
        {
            public int? AssetId { get; set; }
            public Guid? CoreAssetId { get; set; }
            public DateTimeOffset StartingOn { get; set; }
        }
    }
}
