/*
 * Copies the command's IsSynced value onto the vehicle history record matched by MobileId. Because
 * the value is copied rather than fixed at true, the same command can also clear the flag. The
 * VehicleHistoryRecord table is locked before the connection is fetched and unlocked in the
 * finally block, so the lock is released even after a failed query or update. A missing record is
 * logged as a warning, and exceptions are logged as errors and swallowed.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
  internal class LocalMarkVehicleHistoryEntryAsSyncedCommandHandler 
    : ILocalCommandHandler<MarkVehicleHistoryEntryAsSyncedCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalMarkVehicleHistoryEntryAsSyncedCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(MarkVehicleHistoryEntryAsSyncedCommand command)
    {
      try
      {
        await this._dbConnectionProvider.LockTable<VehicleHistoryRecord>();
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // Only the first row with a matching MobileId is changed; any other rows sharing that
        // MobileId keep their old flag.
        VehicleHistoryRecord vehicleHistoryRecord = await connection.Table<VehicleHistoryRecord>().FirstOrDefaultAsync(
          (System.Linq.Expressions.Expression<Func<VehicleHistoryRecord, bool>>) (record => record.MobileId == command.MobileId));
        if (vehicleHistoryRecord != null)
        {
          vehicleHistoryRecord.IsSynced = command.IsSynced;
          await connection.UpdateAsync((object) vehicleHistoryRecord);
        }
        else
          Log.Warning(string.Format("Could not find vehicle history record {0} to mark as synced", (object) command.MobileId));
      }
      catch (Exception ex)
      {
        Log.Error(ex, string.Format("Error marking vehicle history record {0} as synced", (object) command.MobileId));
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<VehicleHistoryRecord>();
      }
    }
  }
}
