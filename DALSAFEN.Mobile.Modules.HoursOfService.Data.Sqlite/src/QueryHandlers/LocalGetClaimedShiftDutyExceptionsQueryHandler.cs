/*
 * Reads the claimed shift duty exception records for one operator whose timestamps fall between
 * the query's start and stop, using the local SQLite connection, and logs any failure and returns
 * an empty sequence instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetClaimedShiftDutyExceptionsQueryHandler : ILocalQueryHandler<GetClaimedShiftDutyExceptionsQuery, IEnumerable<ILocalClaimedShiftDutyException>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetClaimedShiftDutyExceptionsQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            this._dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<ILocalClaimedShiftDutyException>> HandleAsync(GetClaimedShiftDutyExceptionsQuery query)
        {
            try
            {
                var dbConnection = await this._dbConnectionProvider.GetConnectionAsync();
                // Both bounds are inclusive, so with Start 08:00 and Stop 17:00 a record stamped
                // exactly 17:00 is returned.
                return await dbConnection.Table<ClaimedShiftDutyExceptionRecord>()
                    ?.Where(record => record.OperatorId == query.OperatorId && record.Timestamp >= query.Start && record.Timestamp <= query.Stop)
                    ?.ToListAsync();
            }
            catch(Exception ex)
            {
                // The exception is logged and not rethrown, so callers see a failure the same way
                // as a range with no matching records.
                Log.Error(ex, $"Error while querying duty exceptions between {((TimeRangeWithOperatorQuery)query)?.Start} and {((TimeRangeWithOperatorQuery)query)?.Stop}");
            }
            
            // Reached only after a caught exception.
            return Enumerable.Empty<ILocalClaimedShiftDutyException>();
        }
    }
}
