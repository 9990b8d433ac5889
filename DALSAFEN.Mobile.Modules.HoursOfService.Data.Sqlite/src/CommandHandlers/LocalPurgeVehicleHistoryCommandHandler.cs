/*
 * Purges vehicle history rows whose period lies wholly before the command's cutoff. The start-date
 * test is sent to the database, the end-date test is applied to the loaded rows, and only the ids
 * that pass both are deleted. The table is locked before the read and unlocked in finally whether
 * or not a step fails, and errors are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// Deletes vehicle history that started before the cutoff and ended before it.
    /// </summary>
    internal class LocalPurgeVehicleHistoryCommandHandler
        : ILocalCommandHandler<PurgeVehicleHistoryCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        
        public LocalPurgeVehicleHistoryCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }
        
        public async Task HandleAsync(PurgeVehicleHistoryCommand command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<VehicleHistoryRecord>();
                // Only rows whose StartDateTime is before the cutoff are loaded, which narrows the
                // set that the in-memory end-date test has to scan.
                var allRecords = 
                    await db.Table<VehicleHistoryRecord>()
                        .Where(record => record.StartDateTime < command.PurgeHistoryOlderThan)
                        ?.ToListAsync();
                
                // The end-date test runs in memory. With a 1 March cutoff, a record from 20
                // February to 5 March is kept. A record from 20 February with no end is kept.
                var oldRecords =
                    allRecords.Where(
                        record => record.EndDateTime.HasValue && 
                                  record.EndDateTime.Value < command.PurgeHistoryOlderThan);
                
                var oldRecordIds = oldRecords?.Select(record => record.Id);

                // When no loaded row has an end before the cutoff, the delete and its log line are
                // skipped.
                if (oldRecordIds?.Any() == true)
                {
                    // Rows are deleted by id rather than by date, because the start-date filter
                    // alone cannot express the end-date test. The count logged is the value
                    // DeleteAsync returns.
                    var count =
                        await db.Table<VehicleHistoryRecord>()
                            .DeleteAsync(record => oldRecordIds.Contains(record.Id));
                    
                    Log.Info($"Deleted {count} vehicle history records older than {command.PurgeHistoryOlderThan}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while purging old vehicle history data");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<VehicleHistoryRecord>();
            }
        }
        
    }
}
