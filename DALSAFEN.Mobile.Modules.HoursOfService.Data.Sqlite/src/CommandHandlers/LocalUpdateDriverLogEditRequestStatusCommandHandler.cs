using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// Records a step of a stored edit request (received, acknowledged, approved, rejected) at the
    /// command's time; the request is then no longer synced, so the next upload sends the step.
    /// </summary>
    internal class LocalUpdateDriverLogEditRequestStatusCommandHandler : ILocalCommandHandler<UpdateDriverLogEditRequestStatusCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalUpdateDriverLogEditRequestStatusCommandHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(UpdateDriverLogEditRequestStatusCommand command)
        {
            try
            {
                await _dbConnectionProvider.LockTable<DriverLogEditRequestRecord>();
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                var record = await dbConnection.FindAsync<DriverLogEditRequestRecord>(command.EditRequestId);
                if (record == null)
                {
                    Log.Warning($"Could not find edit request {command.EditRequestId} to record {command.Operation}");
                    return;
                }

                switch (command.Operation)
                {
                    case RequestUpdateOperation.Receive:
                        record.ReceivedOn = command.Timestamp;
                        break;
                    case RequestUpdateOperation.Acknowlegde:
                        record.AcknowledgedOn = command.Timestamp;
                        break;
                    case RequestUpdateOperation.Approve:
                        record.ApprovedOn = command.Timestamp;
                        record.RejectedOn = null;
                        break;
                    case RequestUpdateOperation.Reject:
                        record.RejectedOn = command.Timestamp;
                        record.ApprovedOn = null;
                        break;
                }
                record.IsSynced = false;
                await dbConnection.UpdateAsync(record);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error recording {command?.Operation} of edit request {command?.EditRequestId}");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriverLogEditRequestRecord>();
            }
        }
    }
}
