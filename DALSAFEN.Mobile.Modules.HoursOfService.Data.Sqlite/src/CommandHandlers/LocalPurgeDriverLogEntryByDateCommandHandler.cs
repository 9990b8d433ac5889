/*
 * Deletes every driver log entry whose EventOccurredOn is before the command's
 * PurgeEntriesOlderThan in a single query, with the entry table locked for the delete and unlocked
 * in finally. The number DeleteAsync returns is logged; a failure is logged instead of being
 * thrown to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeDriverLogEntryByDateCommandHandler 
        : ILocalCommandHandler<Common.Commands.PurgeDriverLogEntryByDateCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalPurgeDriverLogEntryByDateCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(Common.Commands.PurgeDriverLogEntryByDateCommand command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();
                // The comparison is strict: with a cutoff of 1 March 00:00, an entry at 28
                // February 23:59 is deleted and one at 1 March 00:00 stays.
                var count = 
                    await db.Table<DriverLogEntryRecord>()
                        .Where(record => record.EventOccurredOn < command.PurgeEntriesOlderThan)
                        ?.DeleteAsync();

                Log.Info($"Deleted {count} driver log entries older than {command.PurgeEntriesOlderThan}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While deleting old driver log entries");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
            }
        }
    }
}
