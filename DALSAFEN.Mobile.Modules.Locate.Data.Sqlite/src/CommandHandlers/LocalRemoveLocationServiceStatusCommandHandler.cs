/*
 * Deletes the stored location service status rows whose Id matches a DomainLocationServiceStatus
 * in the command. Entries of other types are ignored, and an empty command returns before the
 * connection is fetched.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.CommandHandlers
{
    internal class LocalRemoveLocationServiceStatusCommandHandler : ILocalCommandHandler<IRemoveLocationServiceStatusCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalRemoveLocationServiceStatusCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IRemoveLocationServiceStatusCommand command)
        {
            if (command.LocationServiceStatuses.Any())
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                var idList = command.LocationServiceStatuses.Where(ds => ds is DomainLocationServiceStatus).Select(dds => ((DomainLocationServiceStatus)dds).Id);
                // No table lock is taken here, unlike the device status handlers. If none of the
                // entries is a DomainLocationServiceStatus, the id list is empty and no row
                // matches.
                await dbConnection.Table<LocationServiceStatus>().DeleteAsync(x => idList.Contains(x.Id));
            }
        }
    }
}
