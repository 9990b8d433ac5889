/*
 * Reads the duty days stored locally for one operator on or after a starting date. It filters by
 * operator in SQLite and by date in memory. The DutyDayRecord table lock is awaited before the
 * query and released in the finally block on every exit. Any exception is logged and gives a null
 * result rather than an empty list.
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
    internal class LocalGetDutyDaysQueryHandler : ILocalQueryHandler<GetDutyDaysQuery, IEnumerable<IDutyDay>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        public LocalGetDutyDaysQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IDutyDay>> HandleAsync(GetDutyDaysQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<DutyDayRecord>();

                List<DutyDayRecord> records = await dbConnection?
                    .Table<DutyDayRecord>()?
                    .Where(record => record.OperatorId == query.OperatorId).ToListAsync();

                // Only the calendar date of DayStart is compared. So, when LogDateStartingOn has
                // no time of day, a day that starts at 23:00 on that date is kept.
                return records?
                    .Where(record => record.DayStart.Date >= query.LogDateStartingOn)?
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"While searching for duty days starting on {query?.LogDateStartingOn}");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DutyDayRecord>();
            }
            return null;
        }
    }
}
