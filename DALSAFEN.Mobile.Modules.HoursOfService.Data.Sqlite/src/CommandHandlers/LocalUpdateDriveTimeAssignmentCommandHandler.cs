using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// Keeps the steps stamped on stored drive time assignments (received, acknowledged, approved,
    /// rejected); they are then no longer synced, so the next upload sends them.
    /// </summary>
    internal class LocalUpdateDriveTimeAssignmentCommandHandler : ILocalCommandHandler<UpdateDriveTimeAssignmentCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalUpdateDriveTimeAssignmentCommandHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(UpdateDriveTimeAssignmentCommand command)
        {
            try
            {
                await _dbConnectionProvider.LockTable<DriveTimeAssignmentRecord>();
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                foreach (var assignment in command.Assignments)
                {
                    var record = await dbConnection.FindAsync<DriveTimeAssignmentRecord>(assignment.Id);
                    if (record == null)
                    {
                        Log.Warning($"Could not find drive time assignment {assignment.Id} to update");
                        continue;
                    }

                    record.ReceivedOn = assignment.ReceivedOn;
                    record.AcknowledgedOn = assignment.AcknowledgedOn;
                    record.ApprovedOn = assignment.ApprovedOn;
                    record.RejectedOn = assignment.RejectedOn;
                    record.IsSynced = false;
                    await dbConnection.UpdateAsync(record);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating drive time assignments");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriveTimeAssignmentRecord>();
            }
        }
    }
}
