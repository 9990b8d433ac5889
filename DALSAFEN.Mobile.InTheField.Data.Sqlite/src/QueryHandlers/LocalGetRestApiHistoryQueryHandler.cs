/*
 * Reads the whole local REST API call history and returns it as IRestApiCall objects, or returns
 * an empty sequence after logging the error if reading fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections;
using DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.QueryHandlers
{
    internal class LocalGetRestApiHistoryQueryHandler
        : ILocalQueryHandler<IGetRestApiHistoryQuery, IEnumerable<IRestApiCall>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetRestApiHistoryQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<IRestApiCall>> HandleAsync(IGetRestApiHistoryQuery query)
        {
            try
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                // All rows are loaded into a list first. The Select is deferred, so each row is
                // copied into a new DomainRestApiCall only as the caller enumerates, with no
                // further database access. No lock is taken and no order is applied.
                return (await dbConnection.Table<DomainRestApiCall>().ToListAsync())
                    .Select((record) => new DomainRestApiCall(record));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return Enumerable.Empty<IRestApiCall>();
        }
    }
}
