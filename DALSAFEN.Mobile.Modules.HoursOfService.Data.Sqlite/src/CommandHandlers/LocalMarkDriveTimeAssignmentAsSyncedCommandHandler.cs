/*
 * Marks one stored drive time assignment as synced. It looks up the record by the Id of the
 * command's item, sets its IsSynced flag and writes the record back. The DriveTimeAssignmentRecord
 * table stays locked through the provider while the read and update run. The finally block
 * releases that lock whether the work succeeds or throws. Errors are logged and swallowed, so
 * callers get a completed task either way.
 */
using AutoMapper;
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
  internal class LocalMarkDriveTimeAssignmentAsSyncedCommandHandler
    : ILocalCommandHandler<MarkAsSyncedCommand<IDriveTimeAssignment>>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;
    private readonly IMapper _mapper;

    public LocalMarkDriveTimeAssignmentAsSyncedCommandHandler(
      IDbConnectionProvider dbConnectionProvider,
      IMapper mapper)
    {
      this._dbConnectionProvider = dbConnectionProvider;
      this._mapper = mapper;
    }

    public async Task HandleAsync(
      MarkAsSyncedCommand<IDriveTimeAssignment> command)
    {
      try
      {
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        await this._dbConnectionProvider.LockTable<DriveTimeAssignmentRecord>();
        // FirstOrDefaultAsync yields null when no row has the item's Id. In that case nothing is
        // updated and, unlike the other mark-as-synced handlers, nothing is logged.
        DriveTimeAssignmentRecord entry = await connection.Table<DriveTimeAssignmentRecord>().FirstOrDefaultAsync(
          (System.Linq.Expressions.Expression<Func<DriveTimeAssignmentRecord, bool>>) (record => record.Id == command.Item.Id));
        if (entry != null)
        {
          entry.IsSynced = true;
          await connection.UpdateAsync((object) entry);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While marking drive time assignments as sycned");
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<DriveTimeAssignmentRecord>();
      }
    }
  }
}
