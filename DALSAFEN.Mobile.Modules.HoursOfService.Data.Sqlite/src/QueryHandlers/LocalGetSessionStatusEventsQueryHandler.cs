/*
 * Reads the session status change events logged locally for the current driver within a time
 * window, then maps them to domain events in time order. The operator comes from the driver
 * context service when the predicate is evaluated, not from the query; the window comes from the
 * query's Start and Stop. Only active records of the session-status event type are kept. A logged
 * failure returns null, whereas finding no rows returns an empty mapped sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetSessionStatusEventsQueryHandler : ILocalQueryHandler<TimeRangeWithOperatorQuery, IEnumerable<ISessionStatusEvent>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IDriverContextService _driverContextService;
        private readonly IMapper _mapper;

        public LocalGetSessionStatusEventsQueryHandler(IDbConnectionProvider dbConnectionProvider, IDriverContextService driverContextService, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _driverContextService = driverContextService;
            _mapper = mapper;
        }

        public async Task<IEnumerable<ISessionStatusEvent>> HandleAsync(TimeRangeWithOperatorQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                // Both bounds are inclusive: with Start at 08:00 and Stop at 17:00, events at
                // exactly 08:00 and 17:00 are returned, sorted ascending by EventOccurredOn.
                List<DriverLogEntryRecord> records = await dbConnection
                    .Table<DriverLogEntryRecord>()
                    ?.Where(record => record.OperatorId == _driverContextService.CurrentDriver.Id
                        && record.RecordStatus == HosRecordStatus.Active
                        && record.EventType == HosEventType.SessionStatusChange
                        && record.EventOccurredOn >= query.Start
                        && record.EventOccurredOn <= query.Stop)
                    ?.OrderBy(record => record.EventOccurredOn)
                    .ToListAsync();

                // Rows are mapped to DomainSessionStatusEvent and returned through the interface
                // type. A null list is replaced with an empty one before mapping.
                return _mapper.Map<IEnumerable<DomainSessionStatusEvent>>(records ?? Enumerable.Empty<DriverLogEntryRecord>());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed querying for Session Status Events");
            }
            return null;
        }
    }
}
