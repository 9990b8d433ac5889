/*
 * Reads the timestamps of stored air-mile-exemption-exceeded records for one operator from the
 * local SQLite table. The handler locks that table before it opens the connection, and releases
 * the lock in a finally block, so the unlock runs whether the read succeeds or throws. A null
 * query, null operator or null operator id returns an empty sequence without touching the
 * database. Any exception is logged and also yields an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
  internal class LocalGetAirMileExemptionExceededQueryHandler : ILocalQueryHandler<GetAirMileExemptionExceededQuery, IEnumerable<DateTimeOffset>>
  {
    public LocalGetAirMileExemptionExceededQueryHandler(IDbConnectionProvider dbConnectionProvider)
    {
      _dbConnectionProvider = dbConnectionProvider;
    }

    public async Task<IEnumerable<DateTimeOffset>> HandleAsync(GetAirMileExemptionExceededQuery query)
    {
      if (query?.Operator?.Id is null)
        return Enumerable.Empty<DateTimeOffset>();

      try
      {
        await _dbConnectionProvider.LockTable<AirMileExemptionExceededRecord>();
        IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
        // The operator filter is applied in the query, so only that operator's rows are read into
        // the list before being projected to their Timestamp values.
        var results = await dbConnection.Table<AirMileExemptionExceededRecord>()?
          .Where(record => record.OperatorId == query.Operator.Id)
          ?.ToListAsync();
        return results?.Select(record => record.Timestamp);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While searching for Air Mile Exemption Exceeded instances");
      }
      finally
      {
        _dbConnectionProvider.UnlockTable<AirMileExemptionExceededRecord>();
      }

      return Enumerable.Empty<DateTimeOffset>();
    }

    private readonly IDbConnectionProvider _dbConnectionProvider;
  }
}
