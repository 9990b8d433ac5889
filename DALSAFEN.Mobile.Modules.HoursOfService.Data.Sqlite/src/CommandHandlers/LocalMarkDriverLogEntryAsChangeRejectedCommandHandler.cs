/*
 * Sets one stored driver log entry's status to ChangeRejected. Under the DriverLogEntryRecord
 * table lock, it finds the row by EntryId as primary key, sets RecordStatus to
 * HosRecordStatus.ChangeRejected and clears IsSynced, then writes the row back. A missing row logs
 * a warning; any error is logged and swallowed, and the lock is released in finally.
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
    internal class LocalMarkDriverLogEntryAsChangeRejectedCommandHandler : ILocalCommandHandler<MarkDriverLogEntryAsChangeRejectedCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalMarkDriverLogEntryAsChangeRejectedCommandHandler(IDbConnectionProvider dbConnectionProvider) {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(
            MarkDriverLogEntryAsChangeRejectedCommand command) {
            try {
                await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();

                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                // EntryId is used as the primary key; an id with no row leads to the warning
                // branch, not to an exception.
                var record = await dbConnection.FindAsync<DriverLogEntryRecord>(command.EntryId);

                if (record != null) {
                    record.RecordStatus = HosRecordStatus.ChangeRejected;
                    // Clearing IsSynced marks the new status as a local change that is not yet
                    // synced.
                    record.IsSynced = false;

                    await dbConnection.UpdateAsync(record);
                } else {
                    Log.Warning($"Could not find entry {command.EntryId} to mark as change rejected");
                }
            } catch (Exception e) {
                Log.Error(e,
                    $"Error marking entry {command.EntryId} as change rejected");
            }
            finally {
                _dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
            }
        }
    }
}
