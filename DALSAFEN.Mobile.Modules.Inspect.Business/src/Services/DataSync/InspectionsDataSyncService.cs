/*
 * Synchronises locally stored inspection data with the server, and does nothing unless the device
 * reports full internet access. DownloadAsync refreshes the asset inspection history when it has
 * never been refreshed in this process, or when the refresh interval has passed while the app is
 * in the foreground. It tracks the time in a static property that every instance shares.
 * UploadAsync uploads pending inspections, retries failed uploads at most once per retry interval,
 * and uploads checkpoint images. It then expires old inspections, deletes expired image files and
 * purges expired inspections, in that fixed order. Each public method logs any exception instead
 * of rethrowing it, so one failure ends the rest of that run quietly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Downloaders;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.DataSync
{
    public class InspectionsDataSyncService : IDataSyncService<IInspection>
    {
        /// <summary>
        /// Minimum time between history refreshes while in the foreground. With a last refresh 50
        /// minutes ago nothing is downloaded, and at 61 minutes a download runs.
        /// </summary>
        internal TimeSpan AutoRefreshAssetInspectionHistoryInterval { get; set; } = TimeSpan.FromHours(1);        

        /// <summary>
        /// Minimum gap between retry passes for failed uploads, measured against the time stored
        /// under LAST_RETRY_SYNC_KEY.
        /// </summary>
        internal TimeSpan RetryInterval { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Property key that holds the time of the last retry pass.
        /// </summary>
        const string LAST_RETRY_SYNC_KEY = "DALSAFEN.Mobile.Modules.Inspect.Business.Services." +
                                           "DataSync.InspectionsDataSyncService.LastRetry";

        
        /// <summary>
        /// Only stores its dependencies, and does no I/O or work here.
        /// </summary>
        public InspectionsDataSyncService(
            INetworkAccessAccessor networkAccessAccessor,
            IInspectionUploader inspectionUploader,
            ILocalQueryHandler<IGetInspectionIdsForSyncQuery, IEnumerable<int>> localQueryHandler,
            ILocalQueryHandler<IGetCheckpointIdsForSyncQuery, IEnumerable<int>> checkpointQueryHandler,
            ILocalQueryHandler<IGetExpiredImageCheckpointsQuery, IEnumerable<IInspectionCheckpoint>> expiredImageQueryHandler,
            ILocalQueryHandler<IGetFailedInspectionIdsForSyncQuery, IEnumerable<IInspection>> localFailedQueryHandler,
            ILocalCommandHandler<IExpireOldInspectionsCommand> expireInspectionsCommandHandler,
            ILocalCommandHandler<IRemoveCheckpointImageCommand> removeImageCommandHandler,
            ILocalCommandHandler<IPurgeExpiredInspectionsCommand> purgeInspectionsCommandHandler,
            // The concrete manager, so this resolves whether or not another module registers the
            // interface for DateTimeOffset?.
            ApplicationPropertiesManager<DateTimeOffset?> applicationPropertiesManager,
            IImageStorageService imageService,
            IInspectionDownloader inspectionDownloader,
            IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _networkAccessAccessor = networkAccessAccessor;
            _inspectionUploader = inspectionUploader;
            _localQueryHandler = localQueryHandler;
            _checkpointQueryHandler = checkpointQueryHandler;
            _expiredImageQueryHandler = expiredImageQueryHandler;
            _localFailedQueryHandler = localFailedQueryHandler;
            _expireInspectionsCommandHandler = expireInspectionsCommandHandler;
            _removeImageCommandHandler = removeImageCommandHandler;
            _purgeInspectionsCommandHandler = purgeInspectionsCommandHandler;
            _applicationPropertiesManager = applicationPropertiesManager;
            _imageService = imageService;
            _inspectionDownloader = inspectionDownloader;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
        }


        public async Task DownloadAsync()
        {
            Log.Verbose($"{nameof(InspectionsDataSyncService)}.{nameof(DownloadAsync)}() started");
            // Only NetworkAccess.Internet counts, so constrained, local-only and unknown access
            // all skip the download.
            if (_networkAccessAccessor.NetworkAccess != NetworkAccess.Internet)
            {
                Log.Info($"{this}| No internet access. Cannot run data sync download.");
                return;
            }
            Log.Debug($"{this}| Download task fired");
            try
            {
                // && binds tighter than ||, so this reads as (interval elapsed and app in
                // foreground) or never refreshed. The first refresh in a process therefore runs
                // even in the background. The MinValue fallback only keeps the subtraction valid
                // when the value is null.
                if (AutoRefreshAssetInspectionHistoryInterval < DateTimeOffset.Now -
                    (LastAssetInspectionHistoryRefresh ?? DateTimeOffset.MinValue) && _dalsafenEnvironmentManager.AppIsInForeground ||
                    !LastAssetInspectionHistoryRefresh.HasValue)
                {
                    await _inspectionDownloader.DownloadAssetInspectionHistory();
                    // Set only after the download completes, so a thrown download leaves the old
                    // value and the next call tries again.
                    LastAssetInspectionHistoryRefresh = DateTimeOffset.Now;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error downloading inspection history");
            }
            
            Log.Verbose($"{nameof(InspectionsDataSyncService)}.{nameof(DownloadAsync)}() ended");
        }

        
        public async Task UploadAsync()
        {
            Log.Verbose($"{nameof(InspectionsDataSyncService)}.{nameof(UploadAsync)}() started");
            if (_networkAccessAccessor.NetworkAccess != NetworkAccess.Internet)
            {
                Log.Info($"{this}| No internet access. Cannot run data sync upload.");
                return;
            }
            Log.Debug($"{this}| Upload task fired");
            try
            {
                // Marker query with no data, so the handler alone decides which inspections are
                // pending.
                var inspectionQueryToUpload = new GetInspectionIdsForSyncQuery();
                IEnumerable<int> inspectionsToUpload = await _localQueryHandler.HandleAsync(inspectionQueryToUpload);
                foreach (int inspectionId in inspectionsToUpload)
                {
                    Log.Info($"Upload inspection {inspectionId}");
                    // Uploads run one after another. An exception here skips the remaining
                    // uploads, the retry pass and all housekeeping below.
                    await _inspectionUploader.UploadInspectionById(inspectionId);
                }

                // Runs after the regular uploads but is throttled on its own by RetryInterval.
                await RetryFailedInspectionUpload();

                var checkpointQuery = new GetCheckpointIdsForSyncQuery();
                IEnumerable<int> checkpointsToUpload = await _checkpointQueryHandler.HandleAsync(checkpointQuery);
                foreach (int checkpointId in checkpointsToUpload)
                {
                    Log.Info($"Upload checkpoint {checkpointId}");
                    // Each id from the checkpoint query is passed to UploadImagesByInspectionId as
                    // it stands.
                    await _inspectionUploader.UploadImagesByInspectionId(checkpointId);
                }

                // Housekeeping is reached only when every upload step above finished without
                // throwing.
                var expireInspectionsCommand = new ExpireOldInspectionsCommand();
                await _expireInspectionsCommandHandler.HandleAsync(expireInspectionsCommand);

                await CleanUpExpiredImages();
                
                var purgeInspectionsCommand = new PurgeExpiredInspectionsCommand();
                await _purgeInspectionsCommandHandler.HandleAsync(purgeInspectionsCommand);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error uploading inspection data");
            }
            Log.Verbose($"{nameof(InspectionsDataSyncService)}.{nameof(UploadAsync)}() ended");
        }

        private async Task RetryFailedInspectionUpload()
        {
            // Null when no retry pass has ever been recorded.
            DateTimeOffset? lastRetryUtc = _applicationPropertiesManager.Load(LAST_RETRY_SYNC_KEY);

            // A null value always allows a pass. With a last retry at 10:00 and a 15-minute
            // interval, a call at 10:14 skips and one at 10:16 runs.
            if (lastRetryUtc == null || lastRetryUtc + RetryInterval < DateTimeOffset.Now)
            {
                // Saved before the query and the uploads, so a pass that throws still waits a full
                // interval before the next attempt.
                await _applicationPropertiesManager.SaveAsync(LAST_RETRY_SYNC_KEY, DateTimeOffset.Now);

                var failedUploadQuery = new GetFailedInspectionIdsForSyncQuery();
                
                var failedInspectionIdsToUpload = await _localFailedQueryHandler.HandleAsync(failedUploadQuery);
                // Drops inspections whose stored error text equals "BadRequest", so only those are
                // never retried. Null or other error values are still retried. The filter is lazy
                // and is evaluated by the foreach.
                failedInspectionIdsToUpload = failedInspectionIdsToUpload.Where(inspection => inspection.UploadError != HttpStatusCode.BadRequest.ToString());
                foreach (var inspection in failedInspectionIdsToUpload)
                {
                    Log.Info($"Upload previously failed inspection {inspection.Id}");
                    await _inspectionUploader.UploadInspectionById(inspection.Id);
                }
            }
        }

        /// <summary>
        /// For each checkpoint the expired-image query returns, deletes the local image file and
        /// then records the deletion through the remove-image command.
        /// </summary>
        private async Task CleanUpExpiredImages()
        {
            var query = new GetExpiredImageCheckpointsQuery();
            var checkpoints = await _expiredImageQueryHandler.HandleAsync(query);

            foreach (var checkpoint in checkpoints)
            {
                // The file is deleted before the record is updated, so if the command throws, the
                // file is gone while the checkpoint still lists it.
                _imageService.DeleteImageFile(checkpoint.LocalImageFile);
                var removeImageCommand = new RemoveCheckpointImageCommand
                {
                    CheckpointId = checkpoint.Id,
                    ImageDeletedOn = DateTimeOffset.Now.UtcDateTime
                };

                await _removeImageCommandHandler.HandleAsync(removeImageCommand);
            }
        }
        
        /// <summary>
        /// Static and held only in memory, so all instances share it and it is null again after a
        /// restart, which forces a download on the next call.
        /// </summary>
        internal static DateTimeOffset? LastAssetInspectionHistoryRefresh { get; set; }

        private readonly INetworkAccessAccessor _networkAccessAccessor;
        private readonly IInspectionUploader _inspectionUploader;
        private readonly ILocalQueryHandler<IGetInspectionIdsForSyncQuery, IEnumerable<int>> _localQueryHandler;
        private readonly ILocalQueryHandler<IGetCheckpointIdsForSyncQuery, IEnumerable<int>> _checkpointQueryHandler;
        private readonly ILocalQueryHandler<IGetFailedInspectionIdsForSyncQuery, IEnumerable<IInspection>> _localFailedQueryHandler;
        private readonly ILocalQueryHandler<IGetExpiredImageCheckpointsQuery, IEnumerable<IInspectionCheckpoint>> _expiredImageQueryHandler;
        private readonly ILocalCommandHandler<IExpireOldInspectionsCommand> _expireInspectionsCommandHandler;
        private readonly ILocalCommandHandler<IRemoveCheckpointImageCommand> _removeImageCommandHandler;
        private readonly ILocalCommandHandler<IPurgeExpiredInspectionsCommand> _purgeInspectionsCommandHandler;
        /// <summary>
        /// Typed as the interface even though the constructor requires the concrete manager.
        /// </summary>
        private readonly IApplicationPropertiesManager<DateTimeOffset?> _applicationPropertiesManager;
        private readonly IImageStorageService _imageService;
        private readonly IInspectionDownloader _inspectionDownloader;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        /// <summary>
        /// Empty marker types that let the generic handlers be called. Selection rules live in the
        /// handlers.
        /// </summary>
        private class GetInspectionIdsForSyncQuery : IGetInspectionIdsForSyncQuery { }
        private class GetCheckpointIdsForSyncQuery : IGetCheckpointIdsForSyncQuery { }
        private class GetExpiredImageCheckpointsQuery : IGetExpiredImageCheckpointsQuery { }
        private class GetFailedInspectionIdsForSyncQuery : IGetFailedInspectionIdsForSyncQuery { }
        private class ExpireOldInspectionsCommand : IExpireOldInspectionsCommand { }
        private class PurgeExpiredInspectionsCommand : IPurgeExpiredInspectionsCommand { }

        /// <summary>
        /// Carries the checkpoint id and the UTC deletion time. Internal setters keep assignment
        /// inside this assembly.
        /// </summary>
        private class RemoveCheckpointImageCommand : IRemoveCheckpointImageCommand
        {
            public int CheckpointId { get; internal set; }

            public DateTime ImageDeletedOn { get; internal set; }
        }
    }
}
