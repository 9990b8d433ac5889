/*
 * Deletes completed inspections whose InspectionCompletedTimestamp is earlier than the command's
 * PurgeInspectionsOlderThan cutoff. The CompletedInspectionRecord table lock is taken before the
 * connection is fetched and held until the finally block. The number of deleted rows is logged at
 * verbose level only when at least one row was removed. Errors are logged and swallowed.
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
  internal class LocalPurgeCompletedInspectionsCommandHandler 
    : ILocalCommandHandler<PurgeCompletedInspectionsCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeCompletedInspectionsCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeCompletedInspectionsCommand command)
    {
      try
      {
        await this._dbConnectionProvider.LockTable<CompletedInspectionRecord>();
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // DeleteAsync returns the number of rows removed. The comparison is strict, so an
        // inspection completed exactly at the cutoff is kept.
        int num = await connection.Table<CompletedInspectionRecord>()
          .DeleteAsync((System.Linq.Expressions.Expression<Func<CompletedInspectionRecord, bool>>) (row => row.InspectionCompletedTimestamp < command.PurgeInspectionsOlderThan));
        // Returning here still runs the finally block, so the lock is released when nothing was
        // deleted.
        if (num <= 0)
          return;
        Log.Verbose(string.Format("Deleted {0} old inspection(s)", (object) num));
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While deleting old HOS inspections");
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<CompletedInspectionRecord>();
      }
    }
  }
}
