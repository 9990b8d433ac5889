/*
 * Finds every completed checkpoint that still has a local image file while its inspection is
 * marked expired, and returns them as DomainCheckpoint objects. HandleAsync runs one raw SQL
 * statement through the connection and maps each CompletedCheckpoint row. The query object itself
 * is not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;

using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetExpiredImageCheckpointsQueryHandler : ILocalQueryHandler<IGetExpiredImageCheckpointsQuery, IEnumerable<IInspectionCheckpoint>>
    {
        readonly IDbConnectionProvider _connectionProvider;

        /// <summary>
        /// Walks from inspection to component to checkpoint. ExpiredOn IS NOT NULL keeps expired
        /// inspections, and LocalImageFile IS NOT NULL keeps only checkpoints with a stored image
        /// path. Selecting chkpt.* lets the columns map onto CompletedCheckpoint by name.
        /// </summary>
        const string ExpiredImageCheckpointQuery =
                @"SELECT chkpt.* 
    FROM CompletedInspection AS insp
    JOIN CompletedComponent comp ON comp.CompletedInspectionId = insp.Id
    JOIN CompletedCheckpoint chkpt ON chkpt.CompletedComponentId = comp.Id
    WHERE insp.ExpiredOn IS NOT NULL AND chkpt.LocalImageFile IS NOT NULL";

        public LocalGetExpiredImageCheckpointsQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<IInspectionCheckpoint>> HandleAsync(IGetExpiredImageCheckpointsQuery query)
        {
            IEnumerable<DomainCheckpoint> expiredImageCheckpoints;
            
            var connection = await _connectionProvider.GetConnectionAsync();
            var expiredImageCheckpointsQuery = await connection.QueryAsync<CompletedCheckpoint>(ExpiredImageCheckpointQuery);
            // ToList fixes the row set, but Select is deferred, so each enumeration of the result
            // builds fresh DomainCheckpoint objects.
            expiredImageCheckpoints = expiredImageCheckpointsQuery.ToList()
                .Select(checkpoint => new DomainCheckpoint(checkpoint));

            return expiredImageCheckpoints;
        }
    }
}
