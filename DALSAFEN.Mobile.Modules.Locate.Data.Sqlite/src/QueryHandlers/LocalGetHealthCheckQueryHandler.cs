/*
 * Returns the first row of the HealthCheck table mapped to a DomainHealthCheck, or null when the
 * table has no rows.
 */
using AutoMapper;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers
{
    class LocalGetHealthCheckQueryHandler :
        ILocalQueryHandler<IGetHealthCheck, IHealthCheck>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetHealthCheckQueryHandler(
            IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IHealthCheck> HandleAsync(IGetHealthCheck query)
        {
            DomainHealthCheck result = null;

            // There is no filter or ORDER BY, so when the table holds several rows, the result is
            // whichever row SQLite yields first.
            var record = await (await _connectionProvider.GetConnectionAsync())
                .Table<TableModels.HealthCheck>()
                .FirstOrDefaultAsync();

            if (record != null)
            {
                // Uses the HealthCheck-to-DomainHealthCheck map, which ignores Uploaded, so that
                // member keeps its default.
                result = _mapper.Map<DomainHealthCheck>(record);
            }

            return result;
        }
    }
}
