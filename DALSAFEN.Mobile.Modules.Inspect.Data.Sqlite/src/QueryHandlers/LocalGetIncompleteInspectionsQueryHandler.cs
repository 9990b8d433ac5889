/*
 * Returns the local inspections that still need their components downloaded. Only inspections that
 * have not expired and were inspected within the last seven days are returned, each wrapped as a
 * DomainInspection.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using System;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetIncompleteInspectionsQueryHandler : ILocalQueryHandler<IGetIncompleteInspectionsQuery, IEnumerable<IInspection>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetIncompleteInspectionsQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<IInspection>> HandleAsync(IGetIncompleteInspectionsQuery query)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            // The window is computed in UTC, so the comparison holds only if InspectedOn is stored
            // on the same UTC basis.
            var cutOff = DateTime.UtcNow.AddDays(-7);
            // The chained Where calls combine as AND, and an inspection dated exactly at cutOff is
            // still included.
            var dbInspections = await dbConnection.Table<CompletedInspection>().Where(x => x.ExpiredOn == null)
                .Where(inspection => inspection.NeedsComponentDownload).Where(inspection => inspection.InspectedOn >= cutOff).ToListAsync();
            // When no rows match, an empty list is returned rather than null.
            var inspections = dbInspections.Select(template => new DomainInspection(template)).ToList();

            return inspections;
        }
    }
}
