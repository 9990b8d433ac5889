/*
 * Fetches a single inspection by ID from the local store. A match is handed, together with the
 * same connection and the mapper, to QueryHelpers.PopulateInpection to build the full result.
 */
using AutoMapper;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetInspectionByIdQueryHandler : ILocalQueryHandler<IGetInspectionByIdQuery, IInspection>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetInspectionByIdQueryHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IInspection> HandleAsync(IGetInspectionByIdQuery query)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // FirstOrDefaultAsync yields null when no row has this ID; if several did, only the
            // first is used.
            var dbInspection = await dbConnection.Table<CompletedInspection>().Where(insp => insp.Id == query.InspectionId).FirstOrDefaultAsync();
            // A missing inspection returns null instead of throwing, so callers must check the
            // result.
            if (dbInspection == null)
            {
                return null;
            }

            // Passing the same connection lets the helper read related rows from the same
            // database.
            return await QueryHelpers.PopulateInpection(dbInspection, dbConnection, _mapper);
        }
    }
}
