/*
 * Purges driver log edit requests older than the command's OldestAllowedHistory, together with the
 * edit entries that belong to them. Both tables are locked before the read and both are unlocked
 * in finally, so the entry delete and the request delete run under the same pair of locks.
 * Exceptions are logged and not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeDriverLogEditRequestsCommandHandler
        : ILocalCommandHandler<PurgeUserHistoryCommand<IDriverLogEditRequestGroup>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalPurgeDriverLogEditRequestsCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(PurgeUserHistoryCommand<IDriverLogEditRequestGroup> command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();

                await _dbConnectionProvider.LockTable<DriverLogEditRequestRecord>();
                await _dbConnectionProvider.LockTable<DriverLogEditEntryRecord>();

                var oldRequests = 
                    await db.Table<DriverLogEditRequestRecord>()
                            .Where(record => record.RequestedOn < command.OldestAllowedHistory)
                            .ToArrayAsync();

                // When no request is older than the cutoff, both deletes are skipped.
                if (oldRequests?.Any() == true)
                {
                    // The ids are gathered before the requests are deleted, since entries link to
                    // requests only through EditRequestId.
                    var oldRequestIds = oldRequests?.Select(record => record.Id);

                    await db.Table<DriverLogEditEntryRecord>()
                            .Where(record => oldRequestIds.Contains(record.EditRequestId))
                            .DeleteAsync();

                    // Requests are deleted last with the same strict date test as the read, so the
                    // requests removed are those whose entries were just removed.
                    await db.Table<DriverLogEditRequestRecord>()
                            .Where(record => record.RequestedOn < command.OldestAllowedHistory)
                            ?.DeleteAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While purging old edit requests");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriverLogEditRequestRecord>();
                _dbConnectionProvider.UnlockTable<DriverLogEditEntryRecord>();
            }
        }
    }
}
