/*
 * Loads one operator's active co-driver change log entries whose occurrence time falls within the
 * query's start-to-stop window, sorted oldest first. The operator, status and event-type filter
 * runs against the SQLite table. The time window and the ordering are then applied in memory to
 * the fetched list. A null query or any exception yields an empty sequence, and the exception is
 * logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetCoDriverChangeEntriesQueryHandler : ILocalQueryHandler<GetCoDriverChangeEntriesQuery, IEnumerable<ILocalDriverLogEntry>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetCoDriverChangeEntriesQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }


        public async Task<IEnumerable<ILocalDriverLogEntry>> HandleAsync(GetCoDriverChangeEntriesQuery query)
        {
            try
            {
                if (query != null)
                {
                    // Both bounds are inclusive and are compared after converting them to UTC, so
                    // an entry at exactly the stop time is kept.
                    var driverChangeEntries = (await (await _dbConnectionProvider.GetConnectionAsync()).Table<DriverLogEntryRecord>()?
                        .Where(record => record.OperatorId == query.OperatorId && 
                        record.RecordStatus == HosRecordStatus.Active && 
                            record.EventType == HosEventType.CoDriverChange)?.ToListAsync())
                        .Where(record => record.EventOccurredOn >= query.Start.ToUniversalTime() &&
                                    record.EventOccurredOn <= query.Stop.ToUniversalTime())?.OrderBy(record => record.EventOccurredOn)?.ToList();
                    return driverChangeEntries;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // This is reached for a null query or after a logged failure.
            return Enumerable.Empty<ILocalDriverLogEntry>();
        }
    }
}
