/*
 * Deletes claimed shift duty exception rows older than a cutoff read from the command. The
 * connection is fetched and the delete is issued in a single chained await. No table lock is
 * taken, so there is nothing to release afterwards and no finally block.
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
  /// <summary>
  /// Deletes every claimed shift duty exception older than the cutoff, across all operators.
  /// </summary>
  internal class LocalPurgeClaimedShiftDutyExceptionCommandHandler 
    : ILocalCommandHandler<PurgeClaimedShiftDutyExceptionCommand>
  {
    /// <summary>
    /// Supplies the connection; this handler only calls GetConnectionAsync on it.
    /// </summary>
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeClaimedShiftDutyExceptionCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeClaimedShiftDutyExceptionCommand command)
    {
      try
      {
        // The comparison is strict, so an exception stamped exactly at PurgeHistoryOlderThan is
        // kept.
        await (await this._dbConnectionProvider.GetConnectionAsync())
          .Table<ClaimedShiftDutyExceptionRecord>()
          .DeleteAsync(
                                 (System.Linq.Expressions.Expression<Func<ClaimedShiftDutyExceptionRecord, bool>>) 
                                 (record => record.Timestamp < command.PurgeHistoryOlderThan));
      }
      catch (Exception ex)
      {
        // Any failure is logged and swallowed, so the returned task completes normally and the
        // caller cannot tell whether any rows were deleted.
        Log.Error(ex, "Error while purging duty exceptions");
      }
    }
  }
}
