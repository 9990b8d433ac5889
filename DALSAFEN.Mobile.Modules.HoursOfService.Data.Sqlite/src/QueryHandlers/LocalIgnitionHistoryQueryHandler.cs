/*
 * Builds a vehicle's engine power history from the local driver log table. It selects active
 * entries of the engine power event type for the query's vehicle, with no operator filter or
 * ordering. The injected AutoMapper mapper turns each DriverLogEntryRecord into a
 * DomainEnginePowerStatusEvent, and the result is returned through the IEnginePowerStatusEvent
 * interface. Any exception is logged and gives an empty sequence.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Threading.Tasks;
using System.Linq;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;

using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalIgnitionHistoryQueryHandler : ILocalQueryHandler<GetEngineReadingsQuery, IEnumerable<IEnginePowerStatusEvent>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalIgnitionHistoryQueryHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        /// <summary>
        /// query.Vehicle is read without a null check, so a missing query or vehicle throws inside
        /// the try and ends in the logged empty result.
        /// </summary>
        public async Task<IEnumerable<IEnginePowerStatusEvent>> HandleAsync(GetEngineReadingsQuery query)
        {
            try
            {
                var connection = await _dbConnectionProvider.GetConnectionAsync();

                // All three conditions sit in the expression, so SQLite filters on asset, record
                // status and event type. Rows that are not Active are left out, as are other event
                // kinds stored in the same table.
                var matchingLogEntries = await connection
                    .Table<DriverLogEntryRecord>()
                    .Where(record =>
                        record.AssetId == query.Vehicle.Id &&
                        record.RecordStatus == HosRecordStatus.Active &&
                        record.EventType == HosEventType.EnginePowerState)
                    .ToListAsync();

                // The ?? guard hands the mapper an empty list if the read yields null, so the
                // result is empty rather than null. How fields are copied depends on the mapper's
                // configuration.
                return _mapper.Map<IEnumerable<DomainEnginePowerStatusEvent>>(matchingLogEntries ?? Enumerable.Empty<DriverLogEntryRecord>());
            }
            catch(Exception ex)
            {
                Log.Error(ex, $"Failed to get ignition history");
            }

            return Enumerable.Empty<IEnginePowerStatusEvent>();
        }
    }
}
