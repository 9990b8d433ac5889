/*
 * Looks up a stored mobile group by company PIN and returns a lightweight copy of its id, name and
 * PIN, or null when no row has that PIN.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.QueryHandlers
{
    internal class LocalGetMobileGroupByPinQueryHandler : ILocalQueryHandler<IGetMobileGroupByPinQuery, IMobileGroup>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalGetMobileGroupByPinQueryHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<IMobileGroup> HandleAsync(IGetMobileGroupByPinQuery query)
        {
            var connection = await _connectionProvider.GetConnectionAsync();
            // Matching is exact equality on CompanyPIN. There is no ordering, so if several rows
            // share a PIN, the first one SQLite returns is used.
            var group = await connection.Table<TableModels.MobileGroup>().Where(mg => mg.CompanyPIN == query.CompanyPIN).FirstOrDefaultAsync();

            // A missing group is reported as null rather than as an exception, so callers must
            // check for it.
            if (group == null)
                return null;

            return new StubMobileGroup()
            {
                Id = group.Id,
                Name = group.Name,
                PIN = group.CompanyPIN
            };
        }

        /// <summary>
        /// A plain settable holder, so the handler hands back only an IMobileGroup and not the
        /// table row itself.
        /// </summary>
        private class StubMobileGroup : IMobileGroup
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string PIN { get; set; }
        }
    }
}
