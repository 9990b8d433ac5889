/*
 * Reads every row of the mobile group table and returns each one wrapped in a DomainMobileGroup,
 * in the order SQLite returns them. An empty table gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetMobileGroupsQueryHandler : ILocalQueryHandler<IGetMobileGroupsQuery, IEnumerable<IMobileGroup>>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetMobileGroupsQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IEnumerable<IMobileGroup>> HandleAsync(IGetMobileGroupsQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();
            // No filter is applied, so groups for every company PIN are included.
            var groups = await connection.Table<TableModels.MobileGroup>().ToListAsync();

            // ToList builds the wrappers now, so the result is not re-projected each time a caller
            // enumerates it.
            return groups.Select(mg => new DomainMobileGroup(mg)).ToList();
        }
    }
}
