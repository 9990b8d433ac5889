/*
 * Finds when an asset was last inspected, going only by inspections that came from the remote.
 * When there are none, it falls back to a date seven days back.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetMostRecentAssetInspectionQueryHandler :
        ILocalQueryHandler<IGetMostRecentAssetInspectionQuery, DateTime>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetMostRecentAssetInspectionQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<DateTime> HandleAsync(IGetMostRecentAssetInspectionQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            // Local rows, where FromRemote is false, are ignored, so an inspection done on this
            // device does not move the date.
            var completedInspection = await connection.Table<CompletedInspection>()
                .Where(x => x.AssetId == query.AssetId && x.FromRemote)
                .OrderByDescending(x => x.InspectedOn)
                .FirstOrDefaultAsync();

            // With no remote rows, a call at noon UTC returns noon UTC seven days earlier.
            if (completedInspection == null)
                return DateTime.UtcNow.AddDays(-7);

            return completedInspection.InspectedOn;
        }
    }
}
