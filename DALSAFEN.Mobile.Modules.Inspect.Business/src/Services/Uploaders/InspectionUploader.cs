/*
 * Sends a locally stored inspection to the server, then uploads its checkpoint images.
 * UploadInspectionById loads the inspection and skips it if it is missing or already has a server
 * id. It fills zero or missing meter readings from a fresh asset refresh, then sends it. On
 * success it clears the upload error, records the server id and saves the server's copy under the
 * local id. A failed send that is not offline marks the inspection with an upload error.
 * UploadImagesByInspectionId only proceeds once the inspection has a positive server id, so it
 * follows a successful upload, and it runs at most five image uploads at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Uploaders
{
    internal class InspectionUploader : IInspectionUploader
    {
        private readonly IAssetService _assetService;
        private readonly ILocalQueryHandler<IGetInspectionByIdQuery, IInspection> _inspectionByIdHandler;
        private readonly IOnlineCommandHandler<ISaveInspectionCommand> _saveHandler;
        private readonly ILocalCommandHandler<IUpdateInspectionServerIdCommand> _updateHandler;
        private readonly ICheckpointImageUploader _checkpointImageUploader;
        private readonly IOnlineQueryHandler<IGetInspectionDetailsQuery,
            IInspection> _onlineDetailsQueryHandler;
        private readonly ILocalCommandHandler<SaveEntityCommand<IInspection>> _localSaveEntityHandler;
        private readonly ILocalCommandHandler<MarkInspectionWithUploadErrorCommand> _localMarkInspectionWithUploadErrorHandler;
        private readonly ILocalCommandHandler<ClearInspectionUploadErrorCommand> _localClearInspectionUploadErrorCommandHandler;

        public InspectionUploader(IAssetService assetService,
        ILocalQueryHandler<IGetInspectionByIdQuery, IInspection> inspectionByIdHandler,
        IOnlineCommandHandler<ISaveInspectionCommand> saveHandler,
        ILocalCommandHandler<IUpdateInspectionServerIdCommand> updateHandler,
        ICheckpointImageUploader checkpointImageUploader,
        IOnlineQueryHandler<IGetInspectionDetailsQuery, IInspection> onlineDetailsQueryHandler,
        ILocalCommandHandler<SaveEntityCommand<IInspection>> localSaveEntityHandler,
        ILocalCommandHandler<MarkInspectionWithUploadErrorCommand> localMarkInspectionWithUploadErrorHandler,
        ILocalCommandHandler<ClearInspectionUploadErrorCommand> localClearInspectionUploadErrorCommandHandler)
        {
            _assetService = assetService;
            _inspectionByIdHandler = inspectionByIdHandler;
            _saveHandler = saveHandler;
            _updateHandler = updateHandler;
            _checkpointImageUploader = checkpointImageUploader;
            _onlineDetailsQueryHandler = onlineDetailsQueryHandler;
            _localSaveEntityHandler = localSaveEntityHandler;
            _localMarkInspectionWithUploadErrorHandler = localMarkInspectionWithUploadErrorHandler;
            _localClearInspectionUploadErrorCommandHandler = localClearInspectionUploadErrorCommandHandler;
        }

        /// <summary>
        /// Every exception is caught and logged, so the caller never sees a failure. A failed call
        /// simply leaves the inspection for a later attempt.
        /// </summary>
        public async Task UploadInspectionById(int inspectionId)
        {
            try
            {
                var inspection = await _inspectionByIdHandler.HandleAsync(new GetInspectionByIdQuery(inspectionId));
                if (inspection == null || inspection.ServerInspectionId > 0)
                {
                    // the inspection has been uploaded already, no need to upload now.
                    // could be caused by an interrupted flow, which was able to get past this point.
                    return;
                }

                // If either reading is null or zero, the asset is refreshed and both readings are
                // replaced. For example, with Odometer 12000 and EngineHours null, both readings
                // take the asset's values when the refresh is newer.
                if ((inspection.Odometer ?? 0) == 0 || (inspection.EngineHours ?? 0) == 0)
                {
                    // The time is taken before the refresh. The asset's readings are used only if
                    // it was retrieved after that moment, so an asset that was not actually
                    // refreshed changes nothing. A null or older asset leaves the inspection's own
                    // readings.
                    DateTimeOffset refreshTimestamp = DateTimeOffset.Now;
                    var asset = await _assetService.RefreshAssetAsync(inspection.AssetId);
                    if (asset != null && asset.Retrieved > refreshTimestamp)
                    {
                        inspection.Odometer = asset.Odometer;
                        inspection.OdometerReadingAsOf = asset.Retrieved;
                        inspection.EngineHours = asset.EngineHours;
                        inspection.EngineHoursReadingAsOf = asset.Retrieved;
                    }

                }


                // The command carries the same inspection instance, including any readings just
                // copied in.
                var result = await _saveHandler.HandleAsync(new SaveInspectionCommand(inspection));
                if (result.IsSuccessful)
                {
                    // The returned id is stored locally through the update command and is also
                    // used to fetch the server's copy of the inspection.
                    var serverId = (int) result.Result;
                    await _localClearInspectionUploadErrorCommandHandler.HandleAsync(new ClearInspectionUploadErrorCommand()
                    {
                        LocalInspectionId = inspectionId
                    });
                    await _updateHandler.HandleAsync(new UpdateInspectionServerIdCommand
                    {
                        InspectionId = inspectionId,
                        ServerId = serverId
                    });
                    var onlineResult = await _onlineDetailsQueryHandler.HandleAsync(new GetInspectionDetailsQuery()
                    {
                        InspectionId = serverId
                    });
                    // An offline or empty details response skips the overwrite. The local record
                    // then keeps its uploaded content.
                    if (!onlineResult.IsOffine && onlineResult.Result != null)
                    {
                        var remoteInspection = onlineResult.Result;
                        // The server copy takes the local id so that the save lands on the
                        // existing local record.
                        remoteInspection.Id = inspectionId;
                        await _localSaveEntityHandler.HandleAsync(new SaveEntityCommand<IInspection>(remoteInspection));
                    }
                }
                else if (!result.IsOffine)
                {
                    // error, but the network is not offine
                    Log.Error($"Error uploading an inspection, marking it with an upload error");
                    // Marking happens only for online failures. An offline failure leaves the
                    // inspection unmarked and without a server id.
                    await _localMarkInspectionWithUploadErrorHandler.HandleAsync(new MarkInspectionWithUploadErrorCommand()
                    {
                        LocalInspectionId = inspectionId,
                        UploadError = inspection.UploadError
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"While uploading inspection");
            }
        }

        /// <summary>
        /// The initial load sits outside the try, so an exception from it reaches the caller.
        /// </summary>
        public async Task UploadImagesByInspectionId(int inspectionId)
        {
            var inspection = await _inspectionByIdHandler.HandleAsync(new GetInspectionByIdQuery(inspectionId));
            // A server id of zero or less means the inspection has not been uploaded yet. Image
            // uploads need that id, so the method returns early.
            if (inspection == null || inspection.ServerInspectionId <= 0)
            {
                // the inspection hasn't been uploaded yet, no need to upload its images now.
                // could be caused by an interrupted flow, which was able to get past this point.
                return;
            }

            List<Task> uploadTasks = new List<Task>();
            int maxConcurrentUploads = 5;

            try
            {
                // Components without a server id are skipped, since each upload is addressed by
                // the component's server id. Checkpoints are flattened with their dependencies,
                // and only image-type checkpoints not yet uploaded are selected.
                foreach (var component in inspection.Components.Where(comp => comp.ServerComponentId > 0))
                {
                    // Dependants are included, as their images belong to the same component.
                    foreach (var checkpoint in component.Checkpoints
                        .SelectMany(chkpt => new[] { (IInspectionCheckpoint)chkpt }.Concat(chkpt.Dependencies ?? Enumerable.Empty<IInspectionCheckpoint>()))
                        .Where(chkpt => chkpt.Type.IsImageType && !chkpt.IsImageUploaded))
                    {
                        // When five uploads are pending, the loop waits for any one to finish,
                        // then drops every completed task. For example, with five running and one
                        // done, the count falls to four and the next upload starts. A failed task
                        // is dropped like any completed one, so its exception does not reach the
                        // final WhenAll.
                        while (uploadTasks.Count >= maxConcurrentUploads)
                        {
                            await Task.WhenAny(uploadTasks);
                            uploadTasks.RemoveAll(task => task.IsCompleted);
                        }
                        uploadTasks.Add(_checkpointImageUploader.UploadImageByCheckpointId(checkpoint.Id, component.ServerComponentId, inspection.ServerInspectionId));
                    }
                }
            }
            catch (Exception e)
            {
                // This catch covers the enumeration and the starting of uploads. Uploads already
                // started are still awaited below.
                Log.Error(e);
            }
             

            // This sits outside the try, so a failure of any upload still in the list propagates
            // to the caller.
            await Task.WhenAll(uploadTasks);
        }

        private class GetInspectionByIdQuery : IGetInspectionByIdQuery
        {
            public GetInspectionByIdQuery(int inspectionId)
            {
                InspectionId = inspectionId;
            }

            public int InspectionId { get; }
        }
        /// <summary>
        /// Wraps the inspection instance for the online save handler.
        /// </summary>
        private class SaveInspectionCommand : ISaveInspectionCommand
        {
            public IInspection Inspection { get; }

            public SaveInspectionCommand(IInspection inspection)
            {

                Inspection = inspection;
            }
        }
        /// <summary>
        /// Carries the local inspection id and the server id returned by the save.
        /// </summary>
        private class UpdateInspectionServerIdCommand : IUpdateInspectionServerIdCommand
        {
            public int InspectionId { get; set; }
            public int ServerId { get; set; }
        }

        /// <summary>
        /// InspectionId holds the server id here, not the local one.
        /// </summary>
        private class GetInspectionDetailsQuery : IGetInspectionDetailsQuery
        {
            public int InspectionId { get; set; }
        }
    }
}
