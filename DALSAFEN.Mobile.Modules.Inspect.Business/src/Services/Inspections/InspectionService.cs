/*
 * Cancels or finalizes an inspection. Cancelling deletes the local image files recorded on image
 * checkpoints. Finalizing gives new GUIDs to each component, checkpoint and dependency, and links
 * each dependency to its parent checkpoint. It then refreshes the asset to pick up fresh odometer
 * and engine-hour readings, saves the inspection locally, and uploads the inspection and then its
 * images using the id set by the save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Images;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Inspections
{
    internal class InspectionService : IInspectionService
    {
        private readonly ILocalCommandHandler<ISaveInspectionCommand> _localSaveHandler;
        private readonly IInspectionUploader _inspectionUploader;
        private readonly IImageStorageService _imageStorageService;
        private readonly IAssetService _assetService;


        public InspectionService(ILocalCommandHandler<ISaveInspectionCommand> localSaveHandler,
            IInspectionUploader uploader,
            IImageStorageService imageStorageService,
            IAssetService assetService)
        {
            _localSaveHandler = localSaveHandler;
            _inspectionUploader = uploader;
            _imageStorageService = imageStorageService;
            _assetService = assetService;
        }

        /// <summary>
        /// Delete all local images associated with the given inspection.
        /// </summary>
        public Task CancelInspectionAsync(IInspection inspection)
        {
            // Only the components' own checkpoints are scanned; dependency checkpoints are not
            // visited. ToList collects the matches before any file is deleted.
            inspection.Components
                .SelectMany(component => component.Checkpoints
                    .Where(checkpoint => checkpoint.Type.IsImageType))
                .Where(checkpoint => !string.IsNullOrWhiteSpace(checkpoint.LocalImageFile))
                .ToList()
                .ForEach(checkpoint =>
                {
                    _imageStorageService.DeleteImageFile(checkpoint.LocalImageFile);
                });
            // The deletes run synchronously, so the task returned here is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the inspection locally, then uploads it and its images.
        /// </summary>
        public async Task FinalizeInspectionAsync(IInspection inspection)
        {
            foreach (var component in inspection.Components)
            {
                // New GUIDs are made on every call, so finalizing the same inspection twice
                // replaces the earlier ones.
                component.ExternalGuid = Guid.NewGuid();

                foreach (var checkpoint in component.Checkpoints ?? Enumerable.Empty<IInspectionCheckpointWithDependencies>())
                {
                    checkpoint.ExternalGuid = Guid.NewGuid();

                    foreach (IInspectionCheckpoint dep in checkpoint.Dependencies ?? Enumerable.Empty<IInspectionCheckpoint>())
                    {
                        dep.ExternalGuid = Guid.NewGuid();
                        // This depends on the parent's ExternalGuid already being assigned in the
                        // outer loop, which happens before the dependencies are visited.
                        dep.ParentExternalGuid = checkpoint.ExternalGuid;
                        Log.Info($"Dependency {dep.Prompt} has value {dep.Value} and IsDependencyResponseSelected is {checkpoint.IsDependencyResponseSelected()} and type of child checkpoint is {dep.GetType()}");
                    }
                }
            }

            // update asset to record odometer and engine hour closest to time of inspection
            // note that time stamp retrieval depends on event date/time on device
            DateTimeOffset refreshTimestamp = DateTimeOffset.Now;
            IAsset? asset = await _assetService.RefreshAssetAsync(inspection.AssetId);
            // The timestamp is taken before the refresh, so only data retrieved after that moment
            // is used. For example, if the refresh starts at 10:00:00 and asset.Retrieved is
            // 10:00:02, the readings are copied. An older Retrieved time or a null asset leaves
            // the inspection's readings unchanged.
            if ((asset is not null) && (asset.Retrieved > refreshTimestamp))
            {
                inspection.Odometer = asset.Odometer;
                inspection.OdometerReadingAsOf = asset.Retrieved;
                inspection.EngineHours = asset.EngineHours;
                inspection.EngineHoursReadingAsOf = asset.Retrieved;
            }

            var saveInspectionCommand = new SaveInspectionCommand(inspection);
            await _localSaveHandler.HandleAsync(saveInspectionCommand);
            // The Id is read after the save, so it reflects whatever the save handler set on the
            // inspection.
            int inspectionId = saveInspectionCommand.Inspection.Id;
            // The images are uploaded only after the inspection upload completes, and an exception
            // from that upload stops the image upload.
            await _inspectionUploader.UploadInspectionById(inspectionId);
            await _inspectionUploader.UploadImagesByInspectionId(inspectionId);
        }

        /// <summary>
        /// A command that hands the inspection to the local save handler; its Id is read from it
        /// after saving.
        /// </summary>
        private class SaveInspectionCommand : ISaveInspectionCommand
        {
            public IInspection Inspection { get; private set; }

            public SaveInspectionCommand(IInspection inspection)
            {
                Inspection = inspection;
            }
        }
    }
}
