/*
 * Marks a stored claimed shift-duty exception as synced. When the command carries a
 * ClaimedException, the handler locks the ClaimedShiftDutyExceptionRecord table and finds the row
 * by the exception's Id as primary key. It then sets IsSynced to true and writes the row back; a
 * missing row only logs a warning. Errors are logged and swallowed, and finally calls UnlockTable
 * on every path, including when the command or its exception is null.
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
    internal class LocalMarkClaimedShiftDutyExceptionAsSyncedCommandHandler : ILocalCommandHandler<MarkClaimedShiftDutyExceptionAsSyncedCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalMarkClaimedShiftDutyExceptionAsSyncedCommandHandler(IDbConnectionProvider dbConnectionProvider) {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(MarkClaimedShiftDutyExceptionAsSyncedCommand command) {
            try {
                // A null command or null ClaimedException turns this into a no-op, apart from the
                // finally block.
                if (command?.ClaimedException != null) {
                    await _dbConnectionProvider.LockTable<ClaimedShiftDutyExceptionRecord>();

                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                    var record = await dbConnection.FindAsync<ClaimedShiftDutyExceptionRecord>(command.ClaimedException.Id);

                    if (record != null) {
                        // Only the flag changes; the loaded row is written back, so every other
                        // column keeps its stored value.
                        record.IsSynced = true;
                        await dbConnection.UpdateAsync(record);
                    } else {
                        Log.Warning($"Could not find duty exception {command.ClaimedException.Id} to mark as synced");
                    }
                }
            } catch (Exception e) {
                Log.Error(e,
                    $"Error marking duty exception {command.ClaimedException.Id} as synced");
            }
            finally {
                _dbConnectionProvider.UnlockTable<ClaimedShiftDutyExceptionRecord>();
            }
        }
    }
}
