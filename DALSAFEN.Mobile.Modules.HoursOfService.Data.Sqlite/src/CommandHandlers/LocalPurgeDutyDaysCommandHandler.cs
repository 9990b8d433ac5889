/*
 * Deletes duty days whose DayStart is before the command's PurgeHistoryOlderThan in one query. The
 * table is locked before the connection is fetched and unlocked in finally whatever happens.
 * Exceptions are logged, not thrown.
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
    internal class LocalPurgeDutyDaysCommandHandler
        :ILocalCommandHandler<PurgeDutyDaysCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        
        public LocalPurgeDutyDaysCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }
        
        public async Task HandleAsync(PurgeDutyDaysCommand command)
        {
            try
            {
                await _dbConnectionProvider.LockTable<DutyDayRecord>();
                var db = await _dbConnectionProvider.GetConnectionAsync();
                
                // The comparison is strict, so a day starting exactly at the cutoff is kept; the
                // number of deleted rows is discarded.
                await db.Table<DutyDayRecord>()
                    .Where(record => record.DayStart < command.PurgeHistoryOlderThan)
                    .DeleteAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While purging old DutyDayRecords");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DutyDayRecord>();
            }
        }
    }
}
