/*
 * Answers a device status query by reading every DeviceStatus row from SQLite and mapping each row
 * to a DomainDeviceStatus.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers
{
    class LocalGetDeviceStatusQueryHandler :
        ILocalQueryHandler<IGetDeviceStatus, IEnumerable<IDeviceStatus>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetDeviceStatusQueryHandler(
            IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IDeviceStatus>> HandleAsync(IGetDeviceStatus query)
        {
            // Loads the whole table into memory in the order SQLite returns it, without filtering.
            var records = await (await _connectionProvider.GetConnectionAsync())
                .Table<TableModels.DeviceStatus>()
                .ToListAsync();

            // Select is lazy, so each row is mapped only when the caller enumerates the result,
            // and it is mapped again on every enumeration. An empty table gives an empty sequence.
            return records.Select(record => _mapper.Map<DomainDeviceStatus>(record));
        }
    }
}
