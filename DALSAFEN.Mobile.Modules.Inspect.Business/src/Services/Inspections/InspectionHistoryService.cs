/*
 * Reads inspection history from local storage and keeps it in step with the server. History
 * listings are read locally, and their checkpoints are trimmed to answered ones plus a few fixed
 * types. RefreshInpectionAsync fetches one inspection's details online, optionally downloads its
 * images and writes the result through two local save handlers. It then returns the local copy,
 * which is also what callers get when the server returns nothing.
 * GetInspectionsForAssetAndTemplate refreshes recent inspections for one asset and template this
 * way, one after another, and then reads the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Inspections
{
    internal class InspectionHistoryService : IInspectionHistoryService
    {
        private readonly ILocalQueryHandler<IGetInspectionHistoryQuery, IEnumerable<IInspection>> _localQueryHandler;
        private readonly IOnlineQueryHandler<IGetInspectionDetailsQuery, IInspection> _onlineGetInspectionDetailsHandler;
        private readonly ILocalCommandHandler<SaveEntityCommand<IEnumerable<IInspection>>> _localSaveInspectionHandler;
        private readonly ILocalCommandHandler<SaveEntityCommand<IInspection>> _localSaveInspectionDetailsCommandHandler;
        private readonly ILocalQueryHandler<IGetInspectionByIdQuery, IInspection> _localGetInspectionByIdHandler;
        private readonly ILocalQueryHandler<GetAllInspectionHistoryForAssetAndTemplateQuery, IEnumerable<IInspection>> _localGetAllInspectionHistoryForAssetAndTemplateHandler;
        private readonly IImageStorageService _imageStorageService;

        public InspectionHistoryService(ILocalQueryHandler<IGetInspectionHistoryQuery, IEnumerable<IInspection>> localQueryHandler,
            IOnlineQueryHandler<IGetInspectionDetailsQuery, IInspection> onlineGetInspectionDetailsHandler,
            ILocalCommandHandler<SaveEntityCommand<IInspection>> localSaveInspectionDetailsCommandHandler,
            ILocalCommandHandler<SaveEntityCommand<IEnumerable<IInspection>>> localSaveInspectionHandler,
            ILocalQueryHandler<IGetInspectionByIdQuery, IInspection> localGetInspectionByIdHandler,
            ILocalQueryHandler<GetAllInspectionHistoryForAssetAndTemplateQuery, IEnumerable<IInspection>> localGetAllInspectionHistoryForAssetHandler,
            IImageStorageService imageStorageService)
        {
            _localQueryHandler = localQueryHandler;
            _onlineGetInspectionDetailsHandler = onlineGetInspectionDetailsHandler;
            _localSaveInspectionDetailsCommandHandler = localSaveInspectionDetailsCommandHandler;
            _localSaveInspectionHandler = localSaveInspectionHandler;
            _localGetInspectionByIdHandler = localGetInspectionByIdHandler;
            _localGetAllInspectionHistoryForAssetAndTemplateHandler = localGetAllInspectionHistoryForAssetHandler;
            _imageStorageService = imageStorageService;

        }

        public async Task<IEnumerable<IInspection>> GetInspectionHistoryAsync()
        {
            var inspections = await _localQueryHandler.HandleAsync(new GetInspectionHistoryQuery());

            foreach (var inspection in inspections ?? Enumerable.Empty<IInspection>())
            {
                foreach (var component in inspection.Components ?? Enumerable.Empty<IInspectionComponent>())
                {
                    // Keeps checkpoints that have a non-blank Value, plus those with TypeId 1, 2
                    // or 6 whatever their value. The Where is lazy, so the filter runs again over
                    // the loaded sequence each time Checkpoints is enumerated. Example: a TypeId 3
                    // checkpoint with Value " " is dropped, while a TypeId 2 checkpoint with no
                    // Value is kept.
                    component.Checkpoints = component.Checkpoints?.Where(x =>
                        !string.IsNullOrWhiteSpace(x.Value) ||
                        x.TypeId == 1 ||
                        x.TypeId == 2 ||
                        x.TypeId == 6
                    );
                }
            }

            return inspections;
        }

        public async Task<IInspection> RefreshInpectionAsync(IInspection inspection, bool downloadImages = false)
        {
            // The server is queried by the server-side id, while the local record is tracked by
            // the local Id.
            var query = new GetInspectionDetailsQuery { InspectionId = inspection.ServerInspectionId };
            var details = await _onlineGetInspectionDetailsHandler.HandleAsync(query);

            // Nothing is saved when the online call returns no result or reports being offline.
            // The method then returns whatever is already stored locally.
            if (details?.Result != null && !details.IsOffine)
            {
                // The downloaded inspection takes the local Id, so it is saved and later read back
                // under the same local record id.
                details.Result.Id = inspection.Id;
                // Images are fetched before saving, so the LocalImageFile paths set by the
                // downloads are part of what gets stored.
                if (downloadImages)
                {
                    await DownloadInspectionImages(details.Result);
                }

                // The same result is saved twice, once through the list save handler and once
                // through the single-inspection handler, and both saves are tagged with the query
                // that produced it.
                var saveListCommand = new SaveEntityCommand<IEnumerable<IInspection>>(new[] { details.Result }, query);
                await _localSaveInspectionHandler.HandleAsync(saveListCommand);

                var saveOneCommand = new SaveEntityCommand<IInspection>(details.Result, query);
                await _localSaveInspectionDetailsCommandHandler.HandleAsync(saveOneCommand);
            }

            // Always reads back from local storage, so the caller gets the stored copy rather than
            // the downloaded object.
            return await _localGetInspectionByIdHandler.HandleAsync(new GetInspectionByIdQuery { InspectionId = inspection.Id });
        }


        public async Task<IEnumerable<IInspection>> GetInspectionsForAssetAndTemplate(IAsset asset, IFormTemplate formTemplate)
        {
            var query = new GetAllInspectionHistoryForAssetAndTemplateQuery
            { 
                AssetId = asset.Id, 
                TempalateId = formTemplate.Id
            };

            var allInspectionHistory = await _localGetAllInspectionHistoryForAssetAndTemplateHandler.HandleAsync(query);

            // Only inspections newer than 14 days before now are refreshed, and the cutoff is
            // recomputed for each element. Example: with inspections 3 and 20 days old, only the
            // 3-day-old one is refreshed, but both are returned.
            var inspectionByAssetandTemplate = allInspectionHistory?.Where(x => x.InspectedOn > DateTimeOffset.Now.AddDays(-14));

            foreach (var inspection in inspectionByAssetandTemplate ?? Enumerable.Empty<IInspection>())
            { 
                // Refreshes are awaited one at a time, so they run in sequence, and an exception
                // from one stops the rest.
                await RefreshInpectionAsync(inspection);
            }

            // Queries again so the returned list reflects the refreshed records, including older
            // ones that were not refreshed.
            return await _localGetAllInspectionHistoryForAssetAndTemplateHandler.HandleAsync(query);
        }

        private async Task DownloadInspectionImages(IInspection inspection)
        {
            try
            {
                var tasks = new List<Task>();

                foreach (var component in inspection?.Components ?? Enumerable.Empty<IInspectionComponent>())
                {
                    // Visits the direct dependency checkpoints first, one level deep, then the
                    // top-level checkpoints, and skips null entries.
                    foreach (var checkPoint in (component.Checkpoints.Where(cp => cp.Dependencies != null).SelectMany(cp => cp.Dependencies) ?? Enumerable.Empty<IInspectionCheckpoint>()).Concat(component.Checkpoints).Where(cp => cp != null))
                    {
                        // Only images that exist on the server and have no local file yet are
                        // downloaded.
                        if (!string.IsNullOrEmpty(checkPoint.ServerImageUrl) && string.IsNullOrEmpty(checkPoint.LocalImageFile))
                        {
                            // Downloads run concurrently, and each continuation stores the
                            // returned path on its checkpoint. A failed download makes its
                            // continuation fault, so WhenAll throws.
                            tasks.Add(_imageStorageService.DownloadImageAsync(checkPoint.ServerImageUrl).ContinueWith(task => checkPoint.LocalImageFile = task.Result));
                        }
                    }
                }

                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// The private query types carry the parameters the handlers read; the history query needs
        /// none.
        /// </summary>
        private class GetInspectionHistoryQuery : IGetInspectionHistoryQuery
        {
        }

        private class GetInspectionByIdQuery : IGetInspectionByIdQuery
        {
            public int InspectionId { get; set; }
        }

        private class GetInspectionDetailsQuery : IGetInspectionDetailsQuery
        {
            public int InspectionId { get; set; }
        }
    }
}
