/*
 * Writes one REST API call record to the local history table, copying the supplied call into a
 * table row while holding the table's lock. A null command or a command without a call is ignored,
 * and storage errors are logged instead of thrown.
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
    internal class LocalSaveRestApiCallCommandHandler : ILocalCommandHandler<ISaveRestApiCallCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalSaveRestApiCallCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(ISaveRestApiCallCommand command)
        {
            if (command?.Call != null)
            {
                try
                {
                    var dbConnection = await _connectionProvider.GetConnectionAsync();
                    // This is the same per-type lock the purge handler uses, so an insert and a
                    // purge on this table run one at a time.
                    await _connectionProvider.LockTable<DomainRestApiCall>();
                    try
                    {
                        // The copy constructor takes its fields from any IRestApiCall
                        // implementation and leaves Id unset.
                        await dbConnection.InsertAsync(new DomainRestApiCall(command.Call));
                    }
                    finally
                    {
                        // This inner finally runs only once the lock has been awaited, so a
                        // failure while getting the connection skips the release.
                        _connectionProvider.UnlockTable<DomainRestApiCall>();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error saving REST API use");
                }
            }
        }
    }
}
