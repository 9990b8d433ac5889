/*
 * Empties the local REST API call history table while holding that table's lock, and logs how many
 * records were removed. Failures are logged and swallowed, so callers get no exception from the
 * purge.
 */
using System;
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeRestApiCallHistoryCommandHandler
        : ILocalCommandHandler<IPurgeRestApiCallHistoryCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalPurgeRestApiCallHistoryCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IPurgeRestApiCallHistoryCommand command)
        {
            try
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                // Waits on the shared per-type semaphore so the delete cannot interleave with an
                // insert from the save handler.
                await _connectionProvider.LockTable<DomainRestApiCall>();
                var deleted = await dbConnection.DeleteAllAsync<DomainRestApiCall>();
                // An already empty table returns 0 and nothing is logged.
                if (deleted > 0)
                {
                    Log.Info($"Deleted {deleted} REST API audit records");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error clearing local REST API usage history");
            }
            finally
            {
                // Runs on success and on failure so the semaphore is handed back; UnlockTable logs
                // a failed release rather than throwing.
                _connectionProvider.UnlockTable<DomainRestApiCall>();
            }
        }
    }
}
