/*
 * Returns recent, unexpired completed inspections for an asset from the local SQLite store. A row
 * matches by the local asset id or, when one is given, by the core asset id. HandleAsync builds
 * the filter, loads the matching CompletedInspection rows, and passes them with the connection and
 * mapper to QueryHelpers.PopulateInpections to turn them into domain inspections.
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
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetAssetInspectionHistoryQueryHandler : ILocalQueryHandler<IGetAssetInspectionHistoryQuery, IEnumerable<IInspection>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalGetAssetInspectionHistoryQueryHandler(
            IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task<IEnumerable<IInspection>> HandleAsync(
            IGetAssetInspectionHistoryQuery query)
        {
            // A null or empty Guid core asset id switches off the core-id branch of the filter, so
            // then only AssetId can match.
            var searchByCoreAssetId = query?.CoreAssetId != null &&
                                      query?.CoreAssetId != Guid.Empty;

            var sqliteConnection = await _connectionProvider.GetConnectionAsync();

            // The window is the last 15 days counted back from the current UTC time. The >= below
            // keeps a row inspected exactly at the cutoff.
            var cutOff = DateTime.UtcNow.AddDays(-15);
            var inspections = await sqliteConnection
                                .Table<CompletedInspection>()
                                .Where(inspection => inspection.ExpiredOn == null &&
                                       inspection.InspectedOn >= cutOff &&
                                       (inspection.AssetId == query.AssetId || (searchByCoreAssetId && inspection.CoreAssetId == query.CoreAssetId)))
                                .ToListAsync();

            // This handler applies no sorting of its own, so the result keeps whatever order
            // PopulateInpections returns.
            var domainInspections = await QueryHelpers.PopulateInpections(inspections, sqliteConnection, _mapper);

            return domainInspections;
        }
    }
}
