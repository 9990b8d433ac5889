/*
 * Returns one operator's driver log entries within an inclusive UTC time window, sorted by
 * occurrence time with the oldest first. The base query filters by operator and window. Two
 * optional filters are appended only when the query's flags ask to leave those entries out, and
 * the whole chain is built before ToListAsync runs it. Any exception, including one raised for a
 * null query, is logged and replaced by an empty sequence.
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
    internal class LocalGetDriverLogEntriesQueryHandler : ILocalQueryHandler<GetDriverLogEntriesQuery, IEnumerable<ILocalDriverLogEntry>>
	{
		private readonly IDbConnectionProvider _dbConnectionProvider;

		public LocalGetDriverLogEntriesQueryHandler(IDbConnectionProvider dbConnectionProvider)
		{
			_dbConnectionProvider = dbConnectionProvider;
		}
		
		public async Task<IEnumerable<ILocalDriverLogEntry>> HandleAsync(GetDriverLogEntriesQuery query)
		{
		    try
		    {
                var ds = await _dbConnectionProvider.GetConnectionAsync();
                var startUtc = query.Start.ToUniversalTime();
                var endUtc = query.Stop.ToUniversalTime();
                var driverLogQuery = ds.Table<DriverLogEntryRecord>().Where(record => record.OperatorId == query.OperatorId && 
										record.EventOccurredOn >= startUtc && 
                                        record.EventOccurredOn <= endUtc);
                // Certification events are dropped unless they are requested. With both flags
                // false, only active non-certification entries remain.
                if (!query.IncludeCertificationEvents)
                {
                    driverLogQuery = driverLogQuery.Where(record => record.EventType != HosEventType.RecordCertification);
                }

                // Setting IncludeInactiveEntries returns entries of every record status, not just
                // the active ones.
                if (!query.IncludeInactiveEntries)
                {
                    driverLogQuery = driverLogQuery.Where(record => record.RecordStatus == HosRecordStatus.Active);
                }

                return await driverLogQuery.OrderBy(record => record.EventOccurredOn).ToListAsync();
            }
            catch (Exception ex)
		    {
		        Log.Error(ex, "Failed querying local list of driver logs");
			}
            
			return Enumerable.Empty<ILocalDriverLogEntry>();

        }
    }
}
