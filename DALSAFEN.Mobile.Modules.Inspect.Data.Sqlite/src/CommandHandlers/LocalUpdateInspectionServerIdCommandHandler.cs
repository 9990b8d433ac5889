/*
 * Stores the server-assigned id of a completed inspection in the local SQLite store and stamps the
 * upload time in UTC. After updating the matched row, the handler runs a bulk update that
 * backfills UploadedOn from InspectedOn for every row with a positive server id but no upload
 * time. If the local id matches no row, neither step runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalUpdateInspectionServerIdCommandHandler
        : ILocalCommandHandler<IUpdateInspectionServerIdCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalUpdateInspectionServerIdCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IUpdateInspectionServerIdCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            var completedInspection = await dbConnection.Table<CompletedInspection>().Where(insp => insp.Id == command.InspectionId).FirstOrDefaultAsync();

            if (completedInspection != null)
            {
                completedInspection.ServerInspectionId = command.ServerId;
                completedInspection.UploadedOn = DateTimeOffset.Now.UtcDateTime;
                await dbConnection.UpdateAsync(completedInspection);

                // Set UploadedOn for uploaded inspections that have none yet
                var sql = @"UPDATE CompletedInspection
    SET UploadedOn = InspectedOn
    WHERE CompletedInspection.ServerInspectionId > 0 AND CompletedInspection.UploadedOn IS NULL";

                // The row saved above already has UploadedOn set, so this statement leaves it
                // alone and only touches other rows with ServerInspectionId > 0 and a null
                // UploadedOn.
                await dbConnection.ExecuteAsync(sql);
            }
        }
    }
}
