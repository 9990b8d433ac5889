/*
 * Reads every stored location service status row and wraps each one in a
 * DomainLocationServiceStatus. Its Location is the same row mapped by AutoMapper to a
 * DomainDeviceStatus, so both views come from one record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers
{
    internal class LocalGetLocationServiceStatusQueryHandler : ILocalQueryHandler<IGetLocationServiceStatus, IEnumerable<ILocationServiceStatus>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetLocationServiceStatusQueryHandler(IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<ILocationServiceStatus>> HandleAsync(IGetLocationServiceStatus query)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();

            var table = await dbConnection.Table<LocationServiceStatus>().ToListAsync();
            // Select is deferred. The rows are already loaded, but the wrapping and mapping run
            // each time the caller enumerates the result, producing new objects on every pass.
            var records = table.Select(record =>
            {
                var returnRecord = new DomainLocationServiceStatus(record)
                {
                    Location = _mapper.Map<DomainDeviceStatus>(record)
                };
                return returnRecord;
            });
            return records;
        }
    }
}
