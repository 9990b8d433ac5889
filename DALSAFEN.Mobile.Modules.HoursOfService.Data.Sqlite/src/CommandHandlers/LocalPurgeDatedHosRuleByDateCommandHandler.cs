/*
 * Deletes HOS rule set records stamped before the command's PurgeRulesOlderThan cutoff. The
 * connection is fetched first, then the HosRuleSetRecord table is locked for the delete. The lock
 * is released in the finally block, including when an exception is caught and logged.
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
  internal class LocalPurgeDatedHosRuleByDateCommandHandler 
    : ILocalCommandHandler<PurgeDatedHosRuleByDateCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeDatedHosRuleByDateCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeDatedHosRuleByDateCommand command)
    {
      try
      {
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        await this._dbConnectionProvider.LockTable<HosRuleSetRecord>();
        // Where builds a filtered query and DeleteAsync removes every row it selects. The test is
        // strictly less-than, so a record stamped exactly at the cutoff survives. The
        // null-conditional skips the delete if Where yields null.
        await connection.Table<HosRuleSetRecord>()
          .Where(
                                                      (System.Linq.Expressions.Expression<Func<HosRuleSetRecord, bool>>) 
                                                      (record => record.Timestamp < command.PurgeRulesOlderThan))?.DeleteAsync();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While purging old HOS rules by time stamp");
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<HosRuleSetRecord>();
      }
    }
  }
}
