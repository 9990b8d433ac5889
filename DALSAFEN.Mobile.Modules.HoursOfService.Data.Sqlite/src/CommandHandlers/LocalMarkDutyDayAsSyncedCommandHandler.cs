/*
 * Sets the IsSynced flag on the duty day record whose primary key is the command's LocalId. It
 * locks the DutyDayRecord table before taking the connection, loads the row, updates it if found
 * and logs a warning if not. Any exception is logged with the LocalId and not rethrown. The table
 * is unlocked in the finally block on every path.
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
  internal class LocalMarkDutyDayAsSyncedCommandHandler : 
    ILocalCommandHandler<MarkDutyDayAsSyncedCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalMarkDutyDayAsSyncedCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(MarkDutyDayAsSyncedCommand command)
    {
      try
      {
        await this._dbConnectionProvider.LockTable<DutyDayRecord>();
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // FindAsync looks the row up by primary key and yields null when no row has that key,
        // which sends control to the warning branch.
        DutyDayRecord dutyDayRecord = await connection.FindAsync<DutyDayRecord>((object) command.LocalId);
        if (dutyDayRecord != null)
        {
          dutyDayRecord.IsSynced = true;
          await connection.UpdateAsync((object) dutyDayRecord);
        }
        else
          Log.Warning(string.Format("Could not find dutyDay {0} to mark as synced", (object) command.LocalId));
      }
      catch (Exception ex)
      {
        Log.Error(ex, string.Format("Error marking dutyDay {0} as synced", (object) command.LocalId));
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<DutyDayRecord>();
      }
    }
  }
}
