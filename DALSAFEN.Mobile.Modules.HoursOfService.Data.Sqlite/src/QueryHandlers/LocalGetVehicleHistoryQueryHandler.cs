/*
 * Reads the local vehicle history rows recorded for the driver named in the query. The loaded list
 * is returned directly as IEnumerable<IVehicleHistoryEntry>, which the language allows because the
 * row type implements that interface, so no mapping step is involved. Failures are logged and give
 * an empty sequence.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Threading.Tasks;
using System.Linq;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetVehicleHistoryQueryHandler : ILocalQueryHandler<GetVehicleHistoryQuery, IEnumerable<IVehicleHistoryEntry>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetVehicleHistoryQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IVehicleHistoryEntry>> HandleAsync(GetVehicleHistoryQuery query)
        {
            try
            {
                var connection = await _dbConnectionProvider.GetConnectionAsync();
                // A missing query or driver becomes id 0 instead of throwing, so the lookup then
                // returns only rows whose DriverId is 0. Reading the id into a local first means
                // the predicate compares against a plain captured value.
                var driverId = query?.Driver?.Id ?? 0;
                return await connection.Table<VehicleHistoryRecord>()
                    .Where(historyRecord => historyRecord.DriverId == driverId)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed querying local vehicles history");
            }

            // Reached only after the catch, so callers get an empty sequence, never null, when the
            // read fails.
            return Enumerable.Empty<IVehicleHistoryEntry>();
        }
    }
}
