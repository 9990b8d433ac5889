/*
 * Loads the unassigned drive-time records stored locally for an asset and attaches to each the log
 * dates it affects, read from a child table linked by ParentId. The UnassignedOperationTimeRecord
 * table lock is awaited before the connection is obtained and released in finally; the child table
 * is read without it. The result starts as an empty sequence, so a failure before the first query
 * returns empty. A failure during the loop returns the records with dates set only on those
 * already visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetUnassignedDriveTimeQueryHandler : ILocalQueryHandler<GetUnassignedDriveTimeQuery, IEnumerable<IUnassignedOperationRecord>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        public LocalGetUnassignedDriveTimeQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IUnassignedOperationRecord>> HandleAsync(GetUnassignedDriveTimeQuery query)
        {
            IEnumerable<IUnassignedOperationRecord> result = Enumerable.Empty<IUnassignedOperationRecord>();
            try
            {
                await _dbConnectionProvider.LockTable<UnassignedOperationTimeRecord>();

                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                result = await dbConnection
                    .Table<UnassignedOperationTimeRecord>()?
                    .Where(record => record.AssetId == query.AssetId)?
                    .ToArrayAsync();

                // One child query runs per record, so an asset with 3 records costs 4 database
                // reads in total.
                foreach (IUnassignedOperationRecord record in result ?? Enumerable.Empty<UnassignedOperationTimeRecord>())
                {
                    List<UnassignedDriveTimeAffectedLogDates> affected = await dbConnection
                        .Table<UnassignedDriveTimeAffectedLogDates>()
                        .Where(affected => affected.ParentId == record.Id)
                        .ToListAsync();
                    // Select is deferred, but it projects over the already loaded list, so
                    // enumerating AffectsLogDates makes no further database call.
                    record.AffectsLogDates = affected?
                        .Select(affected => affected.AffectedLogDate);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "While getting unassigned drive time from local DB");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<UnassignedOperationTimeRecord>();
            }
            return result;
        }
    }
}
