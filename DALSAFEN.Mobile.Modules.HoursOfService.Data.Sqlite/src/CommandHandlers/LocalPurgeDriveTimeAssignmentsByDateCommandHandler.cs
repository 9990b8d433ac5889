/*
 * Purges drive time assignments whose LogStartedOn is before the command's cutoff, together with
 * their child rows in three other tables. HandleAsync takes the connection and locks the
 * assignment table. It reads the old assignments, deletes each one's children, then deletes the
 * assignments themselves. The unlock in finally runs whether or not a step fails, and any
 * exception is logged rather than passed to the caller.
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
    internal class LocalPurgeDriveTimeAssignmentsByDateCommandHandler:
        ILocalCommandHandler<PurgeDriveTimeAssignmentsByDateCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        
        public LocalPurgeDriveTimeAssignmentsByDateCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }
        
        public async Task HandleAsync(PurgeDriveTimeAssignmentsByDateCommand command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<DriveTimeAssignmentRecord>();
                
                // The cutoff is strict: with a 1 March cutoff, an assignment started on 28
                // February is purged and one started at exactly 1 March is kept.
                var oldAssignments= 
                    await db.Table<DriveTimeAssignmentRecord>()
                        ?.Where(record => record.LogStartedOn < command.PurgeAssignmentsOlderThan)
                        .ToListAsync();

                // Children are deleted before their parents because they can be found only through
                // oldAssignment.Id; deleting the assignments first would leave their child rows
                // with no parent and no way to reach them by date.
                foreach (var oldAssignment in oldAssignments)
                {
                    await db.Table<DriveTimeAssignmentLogEntryRecord>()
                        .DeleteAsync(record => record.ParentAssignmentId == oldAssignment.Id);
                    
                    await db.Table<DriveTimeAssignmentAffectedLogDates>()
                        .DeleteAsync(record => record.ParentId == oldAssignment.Id);

                    await db.Table<AssignmentEntryRecord>()
                        .DeleteAsync(record => record.ParentId == oldAssignment.Id);
                }
                    
                await db.Table<DriveTimeAssignmentRecord>()
                    ?.DeleteAsync(record => 
                        record.LogStartedOn < command.PurgeAssignmentsOlderThan);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While purging old drive time assignment records");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriveTimeAssignmentRecord>();
            }
        }
    }
}
