/*
 * Records an upload failure on a local completed inspection: it loads the CompletedInspection row
 * by its local Id, sets the error text and the HasUploadError flag, and writes the whole row back.
 * A missing row or an update that changes nothing is logged rather than thrown, so the caller
 * always completes normally.
 */
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalMarkInspectionWithUploadErrorCommandHandler : ILocalCommandHandler<Common.Commands.MarkInspectionWithUploadErrorCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalMarkInspectionWithUploadErrorCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(Common.Commands.MarkInspectionWithUploadErrorCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();

            // FirstOrDefaultAsync yields null when no row has this Id, which sends control to the
            // else branch below.
            var matchingRecord = await dbConnection.Table<CompletedInspection>()
                .Where(inspection => inspection.Id == command.LocalInspectionId)
                ?.FirstOrDefaultAsync();

            if (matchingRecord != null)
            {
                matchingRecord.UploadError = command.UploadError;

                matchingRecord.HasUploadError = true;

                // UpdateAsync writes every mapped column of the loaded object, matched on the
                // table's primary key, and returns how many rows changed; zero is treated as a
                // failure and only logged.
                var updatedRecordsCount = await dbConnection.UpdateAsync(matchingRecord);

                if (updatedRecordsCount == 0)
                {
                    Log.Error($"Failed to mark inspection as failed to upload");
                }
            }
            else
            {
                Log.Error($"Failed to find local inspection with ID {command.LocalInspectionId} to mark as failed to upload");
            }
        }
    }
}
