/*
 * Marks a stored driver log edit request as synced and refreshes its stored columns from the
 * command's EditRequestGroup. With a non-null group, the handler locks the
 * DriverLogEditRequestRecord table and checks by Id that the row exists. It then maps the group to
 * a fresh record with AutoMapper, sets IsSynced to true and updates by primary key. A null command
 * or group skips everything, including lock and unlock; a missing row logs a warning, and errors
 * are logged and swallowed.
 */
using AutoMapper;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalMarkDriverLogEditRequestAsSyncedCommandHandler : ILocalCommandHandler<MarkDriverLogEditRequestAsSyncedCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalMarkDriverLogEditRequestAsSyncedCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper) {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(MarkDriverLogEditRequestAsSyncedCommand command) {
            if (command?.EditRequestGroup != null) {
                try {
                    await _dbConnectionProvider.LockTable<DriverLogEditRequestRecord>();

                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                    // The lookup only confirms the row exists; its loaded values are discarded on
                    // the next line.
                    var record = await dbConnection.FindAsync<DriverLogEditRequestRecord>(command.EditRequestGroup.Id);

                    if (record != null) {
                        // The mapped record replaces the found one, so every mapped column comes
                        // from the command rather than the database. The update matches the row by
                        // the primary key that the mapping yields.
                        record = _mapper.Map<DriverLogEditRequestRecord>(command.EditRequestGroup);

                        record.IsSynced = true;
                        await dbConnection.UpdateAsync(record);
                    } else {
                        Log.Warning($"Could not find edit request {command.EditRequestGroup?.Id} to mark as synced");
                    }
                } catch (Exception e) {
                    Log.Error(e,
                        $"Error marking edit request {command.EditRequestGroup?.Id} as synced");
                }
                finally {
                    _dbConnectionProvider.UnlockTable<DriverLogEditRequestRecord>();
                }
            }
        }
    }
}
