/*
 * Handles a request to fetch the inspection history of one asset, given its core asset id. It
 * finds the matching local asset among all known assets, downloads that asset's inspections, reads
 * them back oldest first and turns each into an InspectionCompletedMessage. Each inspection is
 * also handed to the inspection history service for refresh. Once a request carries an id, the
 * finally block dispatches a completion message with whatever was collected, whether the asset was
 * missing or an exception occurred. Requests without an id are only logged.
 */
using System.Linq;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.App.MessageHandlers
{
    internal class DownloadAssetInspectionHistoryMessageHandler : IMessageHandler
    {
        private readonly IAssetService _assetService;
        private readonly IAssetInspectionHistoryService _assetInspectionHistoryService;
        private readonly IInspectionHistoryService _inspectionHistoryService;
        private readonly IMessageDispatcher _messageDispatcher;

        public DownloadAssetInspectionHistoryMessageHandler(IAssetService assetService,
            IAssetInspectionHistoryService assetInspectionHistoryService, IInspectionHistoryService inspectionHistoryService,
            IMessageDispatcher messageDispatcher)
        {
            _assetService = assetService;
            _assetInspectionHistoryService = assetInspectionHistoryService;
            _inspectionHistoryService = inspectionHistoryService;
            _messageDispatcher = messageDispatcher;
        }


        public bool CanHandleAction(string action)
        {
            return action == DownloadAssetInspectionHistoryMessage.ActionName;
        }

        public async void HandleAction(IMessage message)
        {
            // The list is created before the try so that the finally block can dispatch it. It
            // stays empty if the asset is unknown or an exception happens before it is filled.
            var completedInspections = new System.Collections.Generic.List<InspectionCompletedMessage>();
            
            var inspectionHistoryRequest = new DownloadAssetInspectionHistoryMessage(message);
            // Only requests with an id reach the try/finally. Without one, no completion message
            // is dispatched at all.
            if (inspectionHistoryRequest.CoreAsssetId != null)
            {
                try
                {
                    Log.Verbose(
                        $"Starting to download inspections for {inspectionHistoryRequest.CoreAsssetId}");

                    // The whole asset list is loaded and matched in memory by core id. If several
                    // assets share the id, the first one returned wins.
                    var assets = await _assetService.GetAllAssetsAsync();

                    var targetAsset = assets.FirstOrDefault(asset =>
                        asset.CoreAssetId == inspectionHistoryRequest.CoreAsssetId);

                    if (targetAsset != null)
                    {
                        // The download takes both the local Id and the CoreAssetId. It is awaited
                        // before the inspections are read back, so the read follows the finished
                        // download.
                        await _assetInspectionHistoryService.DownloadInspections(targetAsset.Id,
                            targetAsset.CoreAssetId);

                        // Ordering by InspectedOn puts the oldest inspection first, so the
                        // completion message lists inspections in chronological order.
                        var updatedInspections =
                            (await _assetInspectionHistoryService.GetInspections(targetAsset.Id))?.OrderBy(
                                inspection => inspection.InspectedOn);

                        // Select is lazy, but AddRange enumerates it straight away, so every
                        // inspection is mapped here, in the sorted order.
                        completedInspections.AddRange(updatedInspections.Select(inspection =>
                        {
                            // Post-trip covers vehicle and trailer post-trip; this mirrors the mapping in
                            // InspectionRequestMessageHandler in reverse.
                            var isPostTrip = (inspection.InspectionType ==
                                              DvirInspectionType.PostTripVehicle ||
                                              inspection.InspectionType ==
                                              DvirInspectionType.PostTripTrailer);
                            // For example, PreTripTrailer gives IsTrailer true and IsPostTrip
                            // false, while PostTripVehicle gives IsPostTrip true and IsTrailer
                            // false.
                            var isTrailer = inspection.InspectionType ==
                                       DvirInspectionType.PreTripTrailer ||
                                       inspection.InspectionType ==
                                       DvirInspectionType.PostTripTrailer;

                            return new InspectionCompletedMessage()
                            {
                                AssetName = inspection.AssetText,
                                BranchName = inspection.AssetBranch,
                                CoreAsssetId = inspection.CoreAssetId,
                                HoursOfServiceAssetTripId = inspection.HoursOfServiceAssetTripId,
                                InspectionId = inspection.Id,
                                InspectionCompletedTimestamp = inspection.InspectedOn,
                                InspectionTemplateId = inspection.FormTemplateId,
                                IsPostTrip = isPostTrip,
                                IsTrailer = isTrailer,
                                OperatorId = inspection.OperatorId,
                                TrailerNumber = inspection.TrailerNumber
                            };
                        }));
                        
                        // The ordered query is enumerated a second time here, so it re-sorts the
                        // fetched inspections. The fallback to an empty sequence makes the loop do
                        // nothing when GetInspections yields null.
                        foreach (var inspection in updatedInspections ?? Enumerable.Empty<Common.Models.Inspections.IInspection>())
                        {
                            // Each inspection is passed with true as the second argument.
                            _inspectionHistoryService.RefreshInpectionAsync(inspection, true);
                        }
                    }
                    else
                    {
                        Log.Warning(
                            "Received DownloadAssetInspectionHistoryMessage but could not " +
                            $"find known inspect asset with core id {inspectionHistoryRequest.CoreAsssetId}");
                    }
                }
                catch (System.Exception e)
                {
                    // Exceptions from the asset lookup, the download or the mapping are logged and
                    // not rethrown. The finally block still runs afterwards.
                    Log.Error(e);
                }
                finally
                {
                    Log.Verbose(
                        $"Dispatching messge that inspections for {inspectionHistoryRequest.CoreAsssetId} are all downloaded");

                    // The completion message pairs the requested core id with the collected list,
                    // which may be partial or empty.
                    _messageDispatcher.Dispatch(new DownloadAssetInspectionHistoryCompleteMessage(
                        inspectionHistoryRequest.CoreAsssetId ?? System.Guid.Empty,
                        completedInspections));
                }
            }
            else
            {
                // No completion message is sent on this path.
                Log.Warning("Received DownloadAssetInspectionHistoryMessage without Core Asset ID - ignoring");
            }
        }
    }
}
