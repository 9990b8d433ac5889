/*
 * Fetches the active record-certification entries of one operator whose certified log start falls
 * within the query's Start-to-Stop window. Both bounds are converted to UTC before the comparison.
 * The rows are filtered in SQLite, sorted by EventOccurredOn and returned as an array typed as
 * IDriverLogEntry. Any exception is logged and produces an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
  internal class LocalGetCertificationEntriesQueryHandler : ILocalQueryHandler<GetCertificationEntriesQuery, IEnumerable<IDriverLogEntry>>
  {
    public LocalGetCertificationEntriesQueryHandler(IDbConnectionProvider dbConnectionProvider)
    {
      _dbConnectionProvider = dbConnectionProvider;
    }

    public async Task<IEnumerable<IDriverLogEntry>> HandleAsync(GetCertificationEntriesQuery query)
    {
      try
      {
        IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
        // ToUniversalTime keeps the instant and only changes the offset. For example, a Start of
        // 00:00 at offset -05:00 becomes 05:00 at offset +00:00.
        DateTimeOffset startUtc = query.Start.ToUniversalTime();
        DateTimeOffset endUtc = query.Stop.ToUniversalTime();
        // The start is inclusive, the end (the next day's start) exclusive; entries with no CertifiedDriverLogStart are skipped.
        // Sorting is by EventOccurredOn, not by the filtered column.
        return await dbConnection.Table<DriverLogEntryRecord>()
          .Where(record => record.OperatorId == query.OperatorId &&
            record.EventType == HosEventType.RecordCertification && record.RecordStatus == HosRecordStatus.Active &&
            record.CertifiedDriverLogStart != null &&
            record.CertifiedDriverLogStart >= startUtc &&
            record.CertifiedDriverLogStart < endUtc)
          .OrderBy(record => record.EventOccurredOn)
          .ToArrayAsync();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Failed querying local list of driver logs entries for certification events");
      }

      return Enumerable.Empty<IDriverLogEntry>();
    }

    private readonly IDbConnectionProvider _dbConnectionProvider;
  }
}
