/*
 * Returns the local ids of completed inspections that are ready to upload. A row qualifies when it
 * has no server inspection id, no upload error flag, and an inspection time at least one minute
 * old. The SQL runs directly on the connection, maps each row to IdObject, and the Id values are
 * then projected and de-duplicated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
	internal class LocalGetInspectionsForSyncQueryHandler : ILocalQueryHandler<IGetInspectionIdsForSyncQuery, IEnumerable<int>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetInspectionsForSyncQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<int>> HandleAsync(IGetInspectionIdsForSyncQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            // The cutoff is one minute before now in UTC, bound as its Ticks. At 10:00:30 UTC, an
            // inspection stamped 10:00:00 is held back until a later call.
            var inspectionDateWithAllowedDelay = System.DateTimeOffset.Now.UtcDateTime.AddMinutes(-1);
            var inspections = await connection.QueryAsync<IdObject>(@"SELECT CompletedInspection.Id
FROM CompletedInspection
WHERE ifnull(CompletedInspection.ServerInspectionId,0) = 0
AND CompletedInspection.HasUploadError = false
AND CompletedInspection.InspectedOn < ?", inspectionDateWithAllowedDelay.Ticks);

            // multiple completed inspections can be created from a single component within a delay on the same inspection 
            return inspections.Select(obj => obj.Id).Distinct();
        }

        public class IdObject
        {
            public int Id { get; set; }
        }
    }
}
