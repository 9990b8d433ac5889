/*
 * Deletes stored air mile exemption exceeded entries for one operator at one instant. A row is
 * removed only when its OperatorId equals the Id of the command's operator and its Timestamp
 * equals ExceededOn. The delete runs under the provider's lock on the
 * AirMileExemptionExceededRecord table, which the finally block releases. Failures are logged and
 * not rethrown.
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
  internal class LocalPurgeAirMileExemptionExceededCommandHandler 
    : ILocalCommandHandler<PurgeAirMileExemptionExceededCommand>
  {
    private readonly IDbConnectionProvider _dbConnectionProvider;

    public LocalPurgeAirMileExemptionExceededCommandHandler(
      IDbConnectionProvider dbConnectionProvider)
    {
      this._dbConnectionProvider = dbConnectionProvider;
    }

    public async Task HandleAsync(PurgeAirMileExemptionExceededCommand command)
    {
      try
      {
        await this._dbConnectionProvider.LockTable<AirMileExemptionExceededRecord>();
        IDbConnection connection = await this._dbConnectionProvider.GetConnectionAsync();
        // All matching rows go in one delete, and if none match nothing is removed and no error is
        // raised. Timestamps are compared with plain equality, so a row whose time differs from
        // ExceededOn by even one tick is kept.
        await connection.Table<AirMileExemptionExceededRecord>()
          .DeleteAsync(
                        (System.Linq.Expressions.Expression<Func<AirMileExemptionExceededRecord, bool>>) 
                        (record => record.OperatorId == command.Operator.Id && record.Timestamp == command.ExceededOn));
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While purging 150 Air Mile distance exceeded");
      }
      finally
      {
        this._dbConnectionProvider.UnlockTable<AirMileExemptionExceededRecord>();
      }
    }
  }
}
