/*
 * Marks a completed checkpoint's image as deleted by recording the command's deletion time,
 * clearing its local file path and saving the row. When no checkpoint has the given id, nothing is
 * written.
 */
using  DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    class LocalRemoveCheckpointImageCommandHandler : ILocalCommandHandler<IRemoveCheckpointImageCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalRemoveCheckpointImageCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IRemoveCheckpointImageCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // FirstOrDefaultAsync yields null rather than throwing when no row matches, and the
            // null check below relies on that.
            var inspectionCheckpoint = await dbConnection.Table<CompletedCheckpoint>()
                .Where(chkpt => chkpt.Id == command.CheckpointId)
                .FirstOrDefaultAsync();

            if (inspectionCheckpoint != null)
            {
                inspectionCheckpoint.ImageDeletedOn = command.ImageDeletedOn;
                // Only the stored path is cleared here; this code does not touch the image file
                // itself.
                inspectionCheckpoint.LocalImageFile = null;
                await dbConnection.UpdateAsync(inspectionCheckpoint);
            }
        }

    }
}
