/*
 * Removes a cached driver's license from local storage in one of two ways, chosen by the runtime
 * type of the license on the command. If the license is already a CachedDriversLicenseRecord, the
 * row with its Id is deleted. Otherwise rows are matched on IsCurrent, ExpirationDate, State,
 * Number, OperatorId and TypeId together. No table lock is taken around either delete, and
 * exceptions are logged without being rethrown.
 */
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
  internal class LocalPurgeCachedDriversLicenseCommandHandler 
    : ILocalCommandHandler<PurgeCachedDriverLicense>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeCachedDriversLicenseCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeCachedDriverLicense command)
    {
      try
      {
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        IDriversLicense driversLicense = command?.DriversLicense;
        // A license loaded from this table carries its row Id, so the delete can target that one
        // row; a record with Id 7, for example, removes only row 7.
        CachedDriversLicenseRecord sqliteRecord = driversLicense as CachedDriversLicenseRecord;
        if (sqliteRecord != null)
        {
          await connection.Table<CachedDriversLicenseRecord>()
            .DeleteAsync((System.Linq.Expressions.Expression<Func<CachedDriversLicenseRecord, bool>>) (row => row.Id == sqliteRecord.Id));
        }
        else
        {
          // All six fields must be equal for a row to be deleted, so a row that differs in any one
          // of them, such as ExpirationDate, stays. Every row that matches on all six is removed,
          // not just the first.
          await connection.Table<CachedDriversLicenseRecord>().DeleteAsync(
            (System.Linq.Expressions.Expression<Func<CachedDriversLicenseRecord, bool>>) 
            (row => row.IsCurrent == command.DriversLicense.IsCurrent && 
            row.ExpirationDate == command.DriversLicense.ExpirationDate && 
            row.State == command.DriversLicense.State && 
            row.Number == command.DriversLicense.Number && row.OperatorId == command.DriversLicense.OperatorId && row.TypeId == command.DriversLicense.TypeId));
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While deleting old cached driver's license");
      }
    }
  }
}
