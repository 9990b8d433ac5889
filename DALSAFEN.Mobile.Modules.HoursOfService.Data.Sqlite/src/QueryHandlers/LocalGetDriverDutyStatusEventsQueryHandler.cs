/*
 * Fetches one operator's active duty-status change entries inside an inclusive UTC time window and
 * maps them to duty-status event objects. Every filter, and the ascending ordering by occurrence
 * time, is expressed on the table query, so the selection is done before any mapping happens. A
 * null query, or any exception (which is logged), produces an empty sequence rather than an error.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetDriverDutyStatusEventsQueryHandler : ILocalQueryHandler<TimeRangeWithOperatorQuery, IEnumerable<IOperatorDutyStatusEvent>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        /// <summary>
        /// Turns the stored log entry records into the domain duty-status event type that is handed
        /// back to callers.
        /// </summary>
        private readonly IMapper _mapper;

        public LocalGetDriverDutyStatusEventsQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }


        public async Task<IEnumerable<IOperatorDutyStatusEvent>> HandleAsync(TimeRangeWithOperatorQuery query)
        {
            try
            {
                if (query != null)
                {
                    var ds = await _dbConnectionProvider.GetConnectionAsync();
                    // The bounds are converted once here, so the query compares the stored times
                    // against UTC values on both ends.
                    var startUtc = query.Start.ToUniversalTime();
                    var endUtc = query.Stop.ToUniversalTime();
                    var driverRecords = (await ds.Table<DriverLogEntryRecord>()?.Where(record => record.OperatorId == query.OperatorId && 
                        record.RecordStatus == HosRecordStatus.Active
                        && record.EventType == HosEventType.OperatorDutyStatusChange
                        && record.EventOccurredOn >= startUtc && record.EventOccurredOn <= endUtc)?.
                        OrderBy(record => record.EventOccurredOn)?.ToListAsync());
                    // The mapped domain type is returned through its interface. A null record list
                    // is replaced by an empty one, so the mapper gets a sequence rather than null.
                    return _mapper.Map<IEnumerable<DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels.DomainDriverDutyStatusEvent>>(
                            driverRecords ?? Enumerable.Empty<DriverLogEntryRecord>());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return Enumerable.Empty<IOperatorDutyStatusEvent>();
        }
    }
}
