/*
 * Fetches one completed checkpoint from the SQLite store by the query's CheckpointId and returns
 * it wrapped as a DomainCheckpoint. Exceptions from the connection or the query are not caught
 * here and reach the caller.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetCheckpointByIdQueryHandler : ILocalQueryHandler<IGetCheckpointByIdQuery, IInspectionCheckpoint>
    {
        readonly IDbConnectionProvider _connectionProvider;

        public LocalGetCheckpointByIdQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IInspectionCheckpoint> HandleAsync(IGetCheckpointByIdQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            // FirstOrDefaultAsync yields null when no row has that Id, and that value is still
            // handed to the DomainCheckpoint constructor below.
            var checkpoint = await connection.Table<CompletedCheckpoint>().Where(dbCheckpoint => dbCheckpoint.Id == query.CheckpointId).FirstOrDefaultAsync();

            return new DomainCheckpoint(checkpoint);
        }
    }
}
