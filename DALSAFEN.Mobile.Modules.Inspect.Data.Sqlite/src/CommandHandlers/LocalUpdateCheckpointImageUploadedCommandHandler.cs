/*
 * Records in the local SQLite store whether a completed checkpoint's image has been uploaded. The
 * handler gets a connection from the provider, looks up the checkpoint row by id, copies the
 * upload time from the command and derives the flag from it, then writes the row back. An id that
 * matches no row is silently ignored.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalUpdateCheckpointImageUploadedCommandHandler
        : ILocalCommandHandler<IUpdateCheckpointIsImageUploadedCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalUpdateCheckpointImageUploadedCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IUpdateCheckpointIsImageUploadedCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // FirstOrDefaultAsync yields null when no row has this id, which the check below
            // relies on.
            var completedCheckpoint = await dbConnection.Table<CompletedCheckpoint>().Where(chkpt => chkpt.Id == command.CheckpointId).FirstOrDefaultAsync();

            if (completedCheckpoint != null)
            {
                completedCheckpoint.ImageUploadedOn = command.ImageUploadedOn;
                // The flag is stored as an integer: a timestamp gives 1 and a null timestamp gives
                // 0, so clearing the time also clears the flag.
                completedCheckpoint.IsImageUploaded = command.ImageUploadedOn.HasValue ? 1 : 0;
                await dbConnection.UpdateAsync(completedCheckpoint);
            }
        }
    }
}
