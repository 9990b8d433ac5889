/*
 * Looks up local driver log entries whose EntryId appears in the query's id list and returns them
 * as ILocalDriverLogEntry, without taking any table lock. A null query, null list or empty list
 * returns an empty sequence without touching the database. A failure during the read is logged and
 * returns null, so callers can tell an error from no match.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetDriverLogEntryByIdQueryHandler
        : ILocalQueryHandler<GetDriverLogEntryByIdQuery, IEnumerable<ILocalDriverLogEntry>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetDriverLogEntryByIdQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<ILocalDriverLogEntry>> HandleAsync(GetDriverLogEntryByIdQuery query)
        {
            if ((query?.DriverLogEntryIds?.Any() ?? false))
            {
                try
                {
                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    var driverEntryTable = dbConnection.Table<DriverLogEntryRecord>();
                    // One query matches records against the whole id list; ids with no record are
                    // simply absent, and repeating an id does not repeat a row.
                    var matchingEntries = await driverEntryTable.Where(record => query.DriverLogEntryIds.Contains(record.EntryId)).ToListAsync();

                    return matchingEntries.Cast<ILocalDriverLogEntry>();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
            }
            else
            {
                return Enumerable.Empty<ILocalDriverLogEntry>();
            }
        }
    }
}
