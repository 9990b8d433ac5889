/*
 * Uploads one checkpoint's photo to the server and records locally that the upload happened. The
 * checkpoint is read from the local store by its local id, and if it is already marked as uploaded
 * nothing else happens. Otherwise an online command sends the local image filename along with the
 * server ids of the inspection and component. Only a successful result triggers the local update
 * that stamps the upload time, so a failed attempt leaves the checkpoint eligible for a later
 * retry.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Uploaders
{
    internal class CheckpointImageUploader : ICheckpointImageUploader
    {
        private readonly ILocalQueryHandler<IGetCheckpointByIdQuery, IInspectionCheckpoint> _checkpointByIdHandler;
        private readonly IOnlineCommandHandler<ISaveCheckpointImageCommand> _saveHandler;
        private readonly ILocalCommandHandler<IUpdateCheckpointIsImageUploadedCommand> _updateHandler;

        public CheckpointImageUploader(
            ILocalQueryHandler<IGetCheckpointByIdQuery, IInspectionCheckpoint> checkpointByIdHandler,
            IOnlineCommandHandler<ISaveCheckpointImageCommand> saveHandler, 
            ILocalCommandHandler<IUpdateCheckpointIsImageUploadedCommand> updateHandler)
        {
            _checkpointByIdHandler = checkpointByIdHandler;
            _saveHandler = saveHandler;
            _updateHandler = updateHandler;
        }
        
        public async Task UploadImageByCheckpointId(int checkpointId, int componentServerId, int inspectionServerId)
        {
            var checkpoint = await _checkpointByIdHandler.HandleAsync(new GetCheckpointByIdQuery(checkpointId));

            // Once the flag is set, repeat calls return early and do not send the same image
            // again.
            if (checkpoint.IsImageUploaded)
            {
                return;
            }

            // The constructor takes the inspection id before the component id, which is the
            // reverse of this method's parameter order, and the call passes them in the
            // constructor's order.
            ISaveCheckpointImageCommand cmd = new SaveCheckpointImageCommand(checkpoint, inspectionServerId, componentServerId);
            
            var result = await _saveHandler.HandleAsync(cmd);

            if (result.IsSuccessful)
            {
                // The timestamp is taken in UTC from the device clock at the moment the upload
                // succeeds.
                await _updateHandler.HandleAsync(new UpdateCheckpointServerImageCommand()
                    {CheckpointId = checkpointId, ImageUploadedOn = DateTimeOffset.Now.UtcDateTime});
            }
        }

        #region Nested Types

        private class GetCheckpointByIdQuery : IGetCheckpointByIdQuery
        {
            public GetCheckpointByIdQuery(int checkpointId)
            {
                this.CheckpointId = checkpointId;
            }
            public int CheckpointId { get; }
        }


        /// <summary>
        /// Only the checkpoint's local image filename is copied into the command, so it carries a
        /// file name, not image bytes.
        /// </summary>
        private class SaveCheckpointImageCommand : ISaveCheckpointImageCommand
        {
            public SaveCheckpointImageCommand(IInspectionCheckpoint checkpoint, int inspectionServerId, int componentServerId)
            {
                this.LocalImageFilename = checkpoint.LocalImageFile;
                this.InspectionServerId = inspectionServerId;
                this.ComponentServerId = componentServerId;
            }

            public string LocalImageFilename { get; }

            public int InspectionServerId { get; }

            public int ComponentServerId { get; }
        }


        private class UpdateCheckpointServerImageCommand : IUpdateCheckpointIsImageUploadedCommand
        {
            public int CheckpointId { get; set; }
            public DateTime? ImageUploadedOn { get; set; }
        }


        #endregion
    }
}
