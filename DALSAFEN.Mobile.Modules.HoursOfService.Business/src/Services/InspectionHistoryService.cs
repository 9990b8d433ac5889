/*
 * Keeps completed inspections in local storage and answers whether a vehicle or trailer was
 * inspected within MaxHistoryAge. TripInspectionsComplete marks per-asset downloads as pending.
 * HandleAction saves the downloaded inspections and then completes that asset's pending signal.
 * HasRecentInspection checks local records, waits up to ten seconds on a pending signal, then
 * checks again. The signal map is static, so every instance shares it under a lock. PurgeHistory
 * removes inspections older than MaxHistoryAge.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class InspectionHistoryService : IInspectionHistoryService, IPurgeHistoryService, IMessageHandler
    {
        /// <summary>
        /// One window serves two purposes: the recent-inspection check and the purge cutoff both
        /// use it. It defaults to one hour.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromHours(1);
        
        /// <summary>
        /// Maps a core asset id to the signal for its inspection download. A completed source means
        /// nothing is pending, so a lookup does not wait. All access to the map locks on the map
        /// itself.
        /// </summary>
        private static Dictionary<Guid, TaskCompletionSource<bool>> _inspectionDownloadsInProgress = new Dictionary<Guid, TaskCompletionSource<bool>>();

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly ICommandQueryRunner _commandQueryRunner;

        public InspectionHistoryService(ICommandQueryRunner commandQueryRunner, ISecurityContextAccessor securityContextAccessor)
        {
            _commandQueryRunner = commandQueryRunner;
            _securityContextAccessor = securityContextAccessor;
        }

        /// <summary>
        /// These two actions are the only ones HandleAction acts on, so the two lists must stay in
        /// step.
        /// </summary>
        public bool CanHandleAction(string action)
        {
            return action == InspectionCompletedMessage.ACTION ||
                   action == DownloadAssetInspectionHistoryCompleteMessage.ACTION;
        }

        /// <summary>
        /// Because the method is async void, the dispatcher gets control back at the first await.
        /// The saves then finish later, and the dispatcher cannot await them.
        /// </summary>
        public async void HandleAction(IMessage message)
        {
            if (message?.Action == InspectionCompletedMessage.ACTION)
            {
                var inspectionMessage = new InspectionCompletedMessage(message);
                Log.Verbose($"HOS got message for inspection {inspectionMessage.InspectionId} for {inspectionMessage.CoreAsssetId}");

                await _commandQueryRunner.HandleLocalCommand(new SaveCompletedInspectionCommand(inspectionMessage));
                Log.Verbose($"Finished saving HOS inspection {inspectionMessage.InspectionId} for {inspectionMessage.CoreAsssetId}");
            }
                
            else if (message?.Action == DownloadAssetInspectionHistoryCompleteMessage.ACTION)
            {
                var downloadCompleteMessage = new DownloadAssetInspectionHistoryCompleteMessage(message);

                // A null inspection list is treated as empty. Every inspection is saved, one at a
                // time, before the download signal completes, so a released waiter's recheck can
                // see them.
                foreach (var inspection in downloadCompleteMessage?.Inspections ?? Enumerable.Empty<InspectionCompletedMessage>())
                {
                    await _commandQueryRunner.HandleLocalCommand(new SaveCompletedInspectionCommand(inspection));
                }

                // With reset set, a completed source is first swapped for a new one and then
                // completed at once. A pending source is completed directly, which releases anyone
                // waiting in HasRecentInspection.
                GetOrCreateDownloadTask(downloadCompleteMessage.CoreAsssetId.Value, true)?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Calling with reset replaces a finished source, so later checks will wait for the new
        /// download. A source that is still pending is kept, so existing waiters stay attached to
        /// it.
        /// </summary>
        public void TripInspectionsComplete(IMotorCarrierVehicle vehicleAsset, IMotorCarrierAsset trailer)
        {
            if (vehicleAsset != null)
            {
                GetOrCreateDownloadTask(vehicleAsset.CoreAssetId, true);
            }
            if (trailer != null)
            {
                GetOrCreateDownloadTask(trailer.CoreAssetId, true);
            }
        }

        /// <summary>
        /// The vehicle id is used unless this is a trailer inspection and the trailer has a
        /// non-empty id. For example, a trailer inspection whose trailer id is Guid.Empty keeps the
        /// vehicle's id. CheckForLocalRecentInspection then narrows that by trailer name. With no
        /// id at all the result is false.
        /// </summary>
        public async Task<bool> HasRecentInspection(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, int inspectionTemplateId, bool isVehicleInspection, bool isPostTripInspection)
        {
            Guid? coreAssetId = vehicle?.CoreAssetId;
            string assetName = vehicle?.Name;

            //We might need to treat the trailer as the asset we're checking if we're downloading inspections for it
            if (!isVehicleInspection && trailer != null && trailer.CoreAssetId != Guid.Empty)
            {
                coreAssetId = trailer.CoreAssetId;
                assetName = trailer.Name;
            }

            if (coreAssetId != null)
            {
                //Check the local database to see if we have pre-downloaded or already downloaded an inspection record
                bool hasRecentInspection = await CheckForLocalRecentInspection(coreAssetId.Value, assetName, trailer, inspectionTemplateId, isVehicleInspection, isPostTripInspection);

                if (hasRecentInspection)
                {
                    Log.Verbose($"Recent local inspection found for {assetName} [{coreAssetId}] - didn't need to download");
                    return hasRecentInspection;
                }

                //If we have a download in progress for the vehicle, wait for it to complete before checking for a recent inspection
                TaskCompletionSource<bool> downloadTask;
                lock (_inspectionDownloadsInProgress)
                {
                    _inspectionDownloadsInProgress.TryGetValue(coreAssetId.Value, out downloadTask);
                }
                // A wait happens only when a source exists and is still incomplete. When no entry
                // exists, or the download has finished, the recheck runs at once.
                if (downloadTask?.Task?.IsCompleted == false)
                {
                    Log.Verbose($"Waiting for inspections to download for {assetName} [{coreAssetId}]");
                    // The wait is capped at 10000 ms. After a timeout the recheck still runs, so
                    // it reflects only the inspections saved so far.
                    if (await Task.WhenAny(downloadTask.Task, Task.Delay(10000)) != downloadTask.Task)
                    {
                        Log.Info($"Timed out waiting for inspections to download for {assetName} [{coreAssetId}]");
                    }
                }

                //After waiting for a bit for a download to finish, check again
                Log.Verbose($"Not waiting for inspection downloads for {coreAssetId}");
                hasRecentInspection = await CheckForLocalRecentInspection(coreAssetId.Value, assetName, trailer, inspectionTemplateId, isVehicleInspection, isPostTripInspection);
                downloadTask = null;

                return hasRecentInspection;
            }
            return false;
        }

        /// <summary>
        /// The cutoff is now minus MaxHistoryAge. With the default at 14:00, inspections before
        /// 13:00 are purged.
        /// </summary>
        public Task PurgeHistory()
        {
            return _commandQueryRunner.HandleLocalCommand(
                new PurgeCompletedInspectionsCommand(DateTimeOffset.Now.Subtract(MaxHistoryAge)));
        }

        /// <summary>
        /// Creates an entry when none exists. When reset is set, a completed entry is replaced,
        /// while a pending one is left alone. The add and the replace both happen under the lock.
        /// </summary>
        private TaskCompletionSource<bool> GetOrCreateDownloadTask(Guid coreAssetId, bool reset = false)
        {
            lock (_inspectionDownloadsInProgress)
            {
                if (!_inspectionDownloadsInProgress.ContainsKey(coreAssetId))
                {
                    _inspectionDownloadsInProgress.Add(coreAssetId, new TaskCompletionSource<bool>());
                }

                if (reset && _inspectionDownloadsInProgress[coreAssetId].Task.IsCompleted)
                {
                    _inspectionDownloadsInProgress[coreAssetId] = new TaskCompletionSource<bool>();
                }
            }

            return _inspectionDownloadsInProgress[coreAssetId];
        }


        private async Task<bool> CheckForLocalRecentInspection(Guid coreAssetId, string assetName, IMotorCarrierAsset trailer, int inspectionTemplateId, bool isVehicleInspection, bool isPostTripInspection)
        {
            DateTimeOffset? mostRecentInspection = null;

            // Loads every completed inspection for the current user. A null result is replaced
            // with an empty sequence.
            var cachedInspections = await _commandQueryRunner.HandleLocalQueryByUserAsync<IEnumerable<ICompletedInspection>>(_securityContextAccessor?.User) ??
                                    Enumerable.Empty<ICompletedInspection>();

            // IsTrailer must equal the negation of isVehicleInspection, so vehicle and trailer
            // records for the same asset and template never mix.
            cachedInspections = cachedInspections.Where(inspection => inspection.CoreAsssetId == coreAssetId &&
                                                                      inspection.InspectionTemplateId == inspectionTemplateId &&
                                                                      inspection.IsPostTrip == isPostTripInspection &&
                                                                      inspection.IsTrailer == !isVehicleInspection);

            var assetTypeString = (isPostTripInspection ? "PostTrip" : "PreTrip") + " " + (isVehicleInspection ? "Vehicle" : "Trailer");

            if (!isVehicleInspection)
            {
                //If this is a trailer inspection, we might need to check the trailer name
                if (trailer?.CoreAssetId == Guid.Empty)
                {
                    if (!string.IsNullOrEmpty(trailer?.Name))
                    {
                        cachedInspections = cachedInspections.Where(inspection => inspection.TrailerNumber == trailer?.Name);
                    }
                }
            }

            Log.Verbose($"{assetName} [{coreAssetId}] had {cachedInspections?.Count()} {assetTypeString} inspections locally");

            if (cachedInspections.Any())
            {
                // Takes the latest completion time among the matching records.
                mostRecentInspection = cachedInspections?.Max(inspection => inspection.InspectionCompletedTimestamp);
                if (mostRecentInspection != null)
                {
                    Log.Verbose($"{assetName} [{coreAssetId}] had most recent {assetTypeString} inspection at {mostRecentInspection}");
                }
            }

            // The bound is inclusive. With a one-hour window, an inspection 45 minutes old counts
            // as recent and one 61 minutes old does not. With no matching record the result is
            // false.
            var hasRecentInspection = mostRecentInspection != null && (DateTimeOffset.Now - mostRecentInspection) <= MaxHistoryAge;

            if (hasRecentInspection)
            {
                Log.Info($"{assetName} [{coreAssetId}] had a {assetTypeString} inspection {((DateTimeOffset.Now - mostRecentInspection)?.TotalHours):0.00} hours ago");
            }
            else
            {
                Log.Info($"{assetName} [{coreAssetId}] had no {assetTypeString} inspection recently");
            }

            return hasRecentInspection;
        }

    }
}
