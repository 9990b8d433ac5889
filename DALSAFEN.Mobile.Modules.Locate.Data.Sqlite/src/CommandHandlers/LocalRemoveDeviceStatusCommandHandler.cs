/*
 * Deletes the stored device status rows named by the command, under the per-table lock that the
 * save handler also takes, so a delete cannot interleave with its duplicate check and insert. An
 * empty command does nothing.
 */
using System;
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
    internal class LocalRemoveDeviceStatusCommandHandler : ILocalCommandHandler<IRemoveDeviceStatusCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalRemoveDeviceStatusCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(IRemoveDeviceStatusCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            if(command.DeviceStatuses.Any())
            {
                // Only entries that are DomainDeviceStatus carry a row Id, and other IDeviceStatus
                // implementations are skipped. The query is lazy and runs when the delete filter
                // reads it.
                var idList = command.DeviceStatuses.Where(ds => ds is DomainDeviceStatus).Select(dds => ((DomainDeviceStatus)dds).Id);
                try
                {
                    await _connectionProvider.LockTable<DeviceStatus>();
                    await dbConnection.Table<DeviceStatus>().DeleteAsync(x => idList.Contains(x.Id));
                }
                finally
                {
                    // The lock is released in finally so that a failed delete still frees it for
                    // other handlers.
                    _connectionProvider.UnlockTable<DeviceStatus>();
                }
            }
        }
    }
}
