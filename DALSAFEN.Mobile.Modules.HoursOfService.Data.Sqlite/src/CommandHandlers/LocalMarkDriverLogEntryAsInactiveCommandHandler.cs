/*
 * Marks one stored driver log entry inactive by setting its RecordStatus to
 * HosRecordStatus.Changed and clearing IsSynced. It works under the DriverLogEntryRecord table
 * lock, loads the row by EntryId as primary key, and fills in an unset motor carrier from the
 * command before writing the row back. A missing row logs a warning; errors are logged and
 * swallowed, and the lock is released in finally.
 */
using AutoMapper;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalMarkDriverLogEntryAsInactiveCommandHandler : ILocalCommandHandler<MarkDriverLogEntryAsInactiveCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalMarkDriverLogEntryAsInactiveCommandHandler(IDbConnectionProvider dbConnectionProvider) {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(
            MarkDriverLogEntryAsInactiveCommand command) {
            try {
                await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();

                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                var record = await dbConnection.FindAsync<DriverLogEntryRecord>(command.EntryId);

                if (record != null) {
                    record.RecordStatus = HosRecordStatus.Changed;
                    record.IsSynced = false;

                    // A null or 0 MotorCarrierId counts as unset and takes CurrentMotorCarrierId
                    // from the command. For example, a stored 0 with a current value of 42 becomes
                    // 42, while a stored 17 is kept unchanged.
                    if (record.MotorCarrierId == null || record.MotorCarrierId == 0) {
                        record.MotorCarrierId = command.CurrentMotorCarrierId;
                    }

                    await dbConnection.UpdateAsync(record);
                } else {
                    Log.Warning($"Could not find entry {command.EntryId} to mark as inactive");
                }
            } catch (Exception e) {
                Log.Error(e,
                    $"Error marking entry {command.EntryId} as inactive");
            }
            finally {
                _dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
            }
        }
    }
}
