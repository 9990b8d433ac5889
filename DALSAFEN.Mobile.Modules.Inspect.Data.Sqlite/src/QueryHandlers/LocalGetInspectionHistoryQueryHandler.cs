using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    /// <summary>
    /// Loads local inspection history and fills in each inspection's components, checkpoints and
    /// issues through QueryHelpers.
    /// </summary>
    class LocalGetInspectionHistoryQueryHandler : ILocalQueryHandler<IGetInspectionHistoryQuery, IEnumerable<IInspection>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetInspectionHistoryQueryHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IInspection>> HandleAsync(IGetInspectionHistoryQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();

            // Only live, locally created inspections are read: expired rows and rows that came
            // from the remote are skipped, and at most the 50 most recently inspected rows are
            // loaded.
            var dbInspections = await connection.Table<CompletedInspection>().Where(inspection => inspection.ExpiredOn == null)
                .Where(inspection => !inspection.FromRemote).OrderByDescending(inspection => inspection.InspectedOn).Take(50).ToListAsync();

            //If I wrote this in the db query, it would be timing out on most real world devices!
            return await dbInspections.PopulateInpections(connection, _mapper); 
        }
    }
}
