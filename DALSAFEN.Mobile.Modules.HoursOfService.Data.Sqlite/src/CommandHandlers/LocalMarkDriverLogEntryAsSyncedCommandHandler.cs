/*
 * Writes a driver log entry from the command back to its stored row and sets the row's sync flag.
 * With a non-null DriverLogEntry, the handler locks the DriverLogEntryRecord table and checks by
 * EntryId that the row exists. It then maps the entry to a new record with AutoMapper, stores
 * command.IsSynced on it and updates. A null command or entry skips all work, including the lock;
 * a missing row logs a warning, and errors are logged and swallowed.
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
    internal class LocalMarkDriverLogEntryAsSyncedCommandHandler : ILocalCommandHandler<MarkDriverLogEntryAsSyncedCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalMarkDriverLogEntryAsSyncedCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper) {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(MarkDriverLogEntryAsSyncedCommand command) {
            if (command?.DriverLogEntry != null) {
                try {
                    await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();

                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                    // The found row is used only as an existence check; its values are not carried
                    // into the update.
                    var record = await dbConnection.FindAsync<DriverLogEntryRecord>(command.DriverLogEntry.EntryId);

                    if (record != null) {
                        // The mapped values replace the loaded row, so the stored columns end up
                        // as they are in the command's entry.
                        record = _mapper.Map<DriverLogEntryRecord>(command.DriverLogEntry);

                        // Taken from the command rather than fixed to true, so the same call can
                        // also clear the flag.
                        record.IsSynced = command.IsSynced;

                        await dbConnection.UpdateAsync(record);
                    } else {
                        Log.Warning($"Could not find entry {command.DriverLogEntry?.EntryId} to mark as synced");
                    }
                } catch (Exception e) {
                    Log.Error(e,
                        $"Error marking entry {command.DriverLogEntry} as synced");
                }
                finally {
                    _dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
                }
            }
        }
    }
}
