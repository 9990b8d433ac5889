/*
 * Lists the local ids of inspections that already have a server id and still hold checkpoints of
 * type 2 or 6 whose IsImageUploaded is 0. One raw SQL statement joins inspection, component and
 * checkpoint. HandleAsync maps the resulting rows through IdObject to plain integers. The query
 * object is not read.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using System.Linq;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetICheckpointsForSyncQueryHandler : ILocalQueryHandler<IGetCheckpointIdsForSyncQuery, IEnumerable<int>>
    {
        readonly IDbConnectionProvider _connectionProvider;
        /// <summary>
        /// Both parent rows must have server ids above 0, so inspections or components not yet
        /// created on the server are skipped. GROUP BY returns one row per inspection even when
        /// several of its checkpoints match.
        /// </summary>
        private const string CheckpointIdQuery = "SELECT CompletedInspection.Id\r\n" +
                                                 "FROM CompletedInspection \r\n" +
                                                 "JOIN CompletedComponent ON CompletedComponent.CompletedInspectionId = CompletedInspection.Id  \r\n" +
                                                 "JOIN CompletedCheckpoint ON CompletedCheckpoint.CompletedComponentId = CompletedComponent.Id  \r\n" +
                                                 "WHERE CompletedInspection.ServerInspectionId > 0\r\n" +
                                                 "AND CompletedComponent.ServerComponentId > 0\r\n" +
                                                 "AND CompletedCheckpoint.IsImageUploaded = 0\r\n" +
                                                 "AND (CompletedCheckpoint.TypeId = 2 OR CompletedCheckpoint.TypeId = 6)\r\n" +
                                                 "GROUP BY CompletedInspection.Id";
        public LocalGetICheckpointsForSyncQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<int>> HandleAsync(IGetCheckpointIdsForSyncQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();
            var queryResult = await connection.QueryAsync<IdObject>(CheckpointIdQuery);
            // Distinct drops any repeated id, although the GROUP BY already yields each inspection
            // once.
            return queryResult.Select(obj => obj.Id).Distinct();
        }
        
        /// <summary>
        /// Row shape for QueryAsync: the selected Id column is mapped onto this property by name.
        /// </summary>
        public class IdObject
        {
            public int Id { set; get; }
        }
    }
}
