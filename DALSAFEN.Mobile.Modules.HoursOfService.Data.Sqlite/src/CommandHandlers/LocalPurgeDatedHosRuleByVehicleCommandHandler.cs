/*
 * Deletes every HOS rule set record whose VehicleId equals the Id of the command's vehicle. The
 * HosRuleSetRecord table lock is taken after the connection is fetched and held until the finally
 * block. Errors are logged with the vehicle Id and not rethrown.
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
  internal class LocalPurgeDatedHosRuleByVehicleCommandHandler 
    : ILocalCommandHandler<PurgeDatedHosRuleByVehicleCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeDatedHosRuleByVehicleCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeDatedHosRuleByVehicleCommand command)
    {
      try
      {
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // A null command or vehicle leaves nullable empty. The fallback of 0 then makes the delete
        // match rows with VehicleId 0 instead of doing nothing.
        int? nullable = command?.Vehicle?.Id;
        int vehicleId = nullable ?? 0;
        await this._dbConnectionProvider.LockTable<HosRuleSetRecord>();
        await connection.Table<HosRuleSetRecord>().Where(
            (System.Linq.Expressions.Expression<Func<HosRuleSetRecord, bool>>)
            (record => record.VehicleId == vehicleId))?.DeleteAsync();
      }
      catch (Exception ex)
      {
        // The null-conditionals keep this log call from throwing on a null command or vehicle, in
        // which case the Id prints as empty text.
        Log.Error(ex, string.Format("Failed to purge vehicle rules for vehicle ID {0}", (object) command?.Vehicle?.Id));
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<HosRuleSetRecord>();
      }
    }
  }
}
