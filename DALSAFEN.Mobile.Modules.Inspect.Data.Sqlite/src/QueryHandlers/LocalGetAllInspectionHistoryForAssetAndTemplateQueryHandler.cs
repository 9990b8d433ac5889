/*
 * Reads completed inspections from the local SQLite store for one asset and one form template,
 * then turns them into domain inspections. HandleAsync gets a connection from the provider,
 * filters the CompletedInspection table, and passes the rows, the same connection and the mapper
 * to QueryHelpers.PopulateInpections.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetAllInspectionHistoryForAssetAndTemplateQueryHandler : ILocalQueryHandler<GetAllInspectionHistoryForAssetAndTemplateQuery, IEnumerable<IInspection>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetAllInspectionHistoryForAssetAndTemplateQueryHandler(
            IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IInspection>> HandleAsync(
            GetAllInspectionHistoryForAssetAndTemplateQuery query)
        {
            var sqliteConnection = await _connectionProvider.GetConnectionAsync();

            // Only rows with a null ExpiredOn count as history. There is no date limit here, so
            // every unexpired match is returned, or an empty list when none match.
            var inspections = await sqliteConnection
                                    .Table<CompletedInspection>()
                                    .Where(inspection =>
                                           inspection.ExpiredOn == null &&
                                           inspection.AssetId == query.AssetId &&
                                           inspection.FormTemplateId == query.TempalateId)
                                    .ToListAsync();

            // The helper gets the same connection, so any further reads it makes go to the same
            // local store.
            var domainInspections = await QueryHelpers.PopulateInpections(inspections, sqliteConnection, _mapper);

            return domainInspections;
        }

    }
}
