/*
 * Deletes every HOS rule set record whose OperatorId equals the Id of the command's driver. The
 * delete runs under the HosRuleSetRecord table lock, which the finally block releases. Failures
 * are logged with the driver Id and swallowed.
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
  internal class LocalPurgeDatedHosRuleByDriverCommandHandler 
    : ILocalCommandHandler<PurgeDatedHosRuleByDriverCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeDatedHosRuleByDriverCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeDatedHosRuleByDriverCommand command)
    {
      try
      {
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // A null command or driver falls back to 0, and the delete then targets rows whose
        // OperatorId is 0 rather than being skipped. For example, a command with a null Driver
        // gives driverId 0.
        int driverId = command?.Driver?.Id ?? 0;
        await this._dbConnectionProvider.LockTable<HosRuleSetRecord>();
        await connection.Table<HosRuleSetRecord>().Where(
            (System.Linq.Expressions.Expression<Func<HosRuleSetRecord, bool>>)
            (record => record.OperatorId == driverId))?.DeleteAsync();
      }
      catch (Exception ex)
      {
        // The null-conditionals keep this log call from throwing when the command or driver is
        // null; the Id then prints as empty text.
        Log.Error(ex, string.Format("Failed to purge driver rules for driver ID {0}", (object) command?.Driver?.Id));
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<HosRuleSetRecord>();
      }
    }
  }
}
