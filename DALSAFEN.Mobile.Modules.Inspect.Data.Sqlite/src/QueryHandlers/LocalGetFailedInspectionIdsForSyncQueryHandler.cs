/*
 * Collects completed inspections that hit an upload error and have no server id, so they can be
 * sent again. HandleAsync pulls rows flagged HasUploadError and keeps those whose
 * ServerInspectionId is null or 0. It then passes them, with the connection and mapper, to
 * QueryHelpers.PopulateInpections to build the IInspection results.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using AutoMapper;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetFailedInspectionIdsForSyncQueryHandler : ILocalQueryHandler<IGetFailedInspectionIdsForSyncQuery, IEnumerable<IInspection>>
    {
        readonly IDbConnectionProvider _connectionProvider;
        readonly IMapper _mapper;

        public LocalGetFailedInspectionIdsForSyncQueryHandler(IDbConnectionProvider connectionProvider, IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IInspection>> HandleAsync(IGetFailedInspectionIdsForSyncQuery query)
        {
            // Getting the connection sits outside the try, so a failure here reaches the caller
            // instead of producing an empty result.
            var connection = await _connectionProvider.GetConnectionAsync();
            try
            {
                var queryResult = await connection.Table<TableModels.CompletedInspection>()
                    .Where(inspection => inspection.HasUploadError)?.ToArrayAsync();
                
                // A null id and an id of 0 are treated alike, as an inspection the server never
                // acknowledged.
                var results = queryResult?.Where(inspection => !inspection.ServerInspectionId.HasValue || 
                                                               inspection.ServerInspectionId == 0)?.ToArray();
                
                return await QueryHelpers.PopulateInpections(results, connection, _mapper);
            }
            catch (Exception ex)
            {
                // Errors from the query or from PopulateInpections are logged, and the method
                // falls back to an empty sequence.
                Log.Error(ex, $"Trying to find inspections that failed to upload");
            }
            return Enumerable.Empty<IInspection>();
        }
    }
}
