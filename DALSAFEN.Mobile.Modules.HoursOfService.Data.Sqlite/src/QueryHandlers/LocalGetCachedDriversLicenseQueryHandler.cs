/*
 * Returns the locally cached driver's licence records whose OperatorId equals the query's
 * DriverId. The records are cast to IDriversLicense rather than mapped, so the table model itself
 * is what the caller receives. Errors raised while getting the connection or running the query are
 * logged and produce an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
  internal class LocalGetCachedDriversLicenseQueryHandler : ILocalQueryHandler<GetCachedDriversLicenseQuery, IEnumerable<IDriversLicense>>
  {
    public LocalGetCachedDriversLicenseQueryHandler(IDbConnectionProvider dbConnectionProvider)
    {
      _dbConnectionProvider = dbConnectionProvider;
    }

    public async Task<IEnumerable<IDriversLicense>> HandleAsync(GetCachedDriversLicenseQuery query)
    {
      try
      {
        IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
        // Cast is deferred: each record is converted only when the caller enumerates the result,
        // after this method has returned.
        return (await dbConnection.Table<CachedDriversLicenseRecord>()?
          .Where(record => record.OperatorId == query.DriverId)
          ?.ToListAsync()).Cast<IDriversLicense>();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "While searching for locally cached driver's licenses");
      }

      return Enumerable.Empty<IDriversLicense>();
    }

    private readonly IDbConnectionProvider _dbConnectionProvider;
  }
}
