/*
 * Loads a driver's duty days that have no certification time and start on or after the query's
 * start date. The operator and uncertified conditions go to SQLite through the table query, and
 * the start-date test runs afterwards in memory on the loaded list. Any exception is logged and
 * yields null rather than an empty list.
 */
using System;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetUncertifiedDutyDaysQueryHander : ILocalQueryHandler<GetUncertifiedDutyDaysQuery, IEnumerable<IDutyDay>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetUncertifiedDutyDaysQueryHander(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IDutyDay>> HandleAsync(GetUncertifiedDutyDaysQuery query)
        {
            try
            {
                var connection = await _dbConnectionProvider.GetConnectionAsync();

                // Only these two conditions narrow the database read. Every uncertified day of the
                // operator is loaded, however old, before the date filter applies.
                var matchingDutyDays = await connection
                    .Table<DutyDayRecord>()
                    .Where(record =>
                        record.OperatorId == query.OperatorId &&
                        record.CertifiedOn == null)
                    .ToListAsync();

                // DayStart.Date drops the time of day, so a day that begins late in the evening on
                // the start date still counts. The ?. turns a null list into a null result.
                return matchingDutyDays?.Where(record => record.DayStart.Date >= query.StartDate).ToList();
            }
            catch(Exception ex)
            {
                // query?.StartDate keeps the log message itself from throwing when the query is
                // null, since a null query also lands in this catch.
                Log.Error(ex, $"While searching for uncertified duty days starting on {query?.StartDate}");
            }

            return null;
        }
    }
}
