using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetDutyDayQueryHandler
        : ILocalQueryHandler<GetDutyDayQuery, IDutyDay>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetDutyDayQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        /// <summary>
        /// Finds a duty day by a positive primary key, or else by operator and timestamp. Returns
        /// null when nothing matches or the lookup fails.
        /// </summary>
        public async Task<IDutyDay> HandleAsync(GetDutyDayQuery query)
        {
            try
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                // The lock is held for the whole search and released in finally, including on the
                // early returns.
                await _dbConnectionProvider.LockTable<DutyDayRecord>();

                // If the query includes the exact row Id then just return it using the PK
                if (query.Id != null)
                {
                    // Id values less than 1 aren't going to find any record so skip them
                    if (query.Id > 0)
                    {
                        // A positive Id with no row returns null here and never falls back to the
                        // timestamp search.
                        return await dbConnection.Table<DutyDayRecord>().Where(record => record.Id == query.Id).FirstOrDefaultAsync();
                    }
                }

                // Otherwise, do a find on the date and operator
                var queryTimestampUtc = query.Timestamp.ToUniversalTime();
                // All of this operator's days are loaded, and the time window is applied in memory
                // below.
                var foundDays =
                    await dbConnection.Table<DutyDayRecord>()
                        .Where(record => record.OperatorId == query.OperatorId)
                        .ToArrayAsync();

                // There can be multiple days for this operator; we need to try and find the one that is a match for the 
                // query date and time.  We should look for day starting in the last 24 hours or less.  Add some buffer
                // to make sure we match on the right record
                var possibleDates = foundDays?.Where(record => (Math.Abs((record.DayStart - queryTimestampUtc).TotalHours) <= 24) )?.ToArray();

                // If the timestamp starts the date - that's the easy one
                var match = possibleDates?.FirstOrDefault(record => record.DayStart.Date == query.Timestamp.Date && record.DayStart <= query.Timestamp);

                // Or - it might be some editing hijinks causing the timestamp to be in the next date so if this is
                // the case - search for that date.
                if (match == null)
                {
                    // The second pass lets the day start up to one hour after the timestamp on the
                    // same date. For example, a 05:30 timestamp matches a day starting at 06:15.
                    match = possibleDates?.FirstOrDefault(record => record.DayStart.Date == query.Timestamp.Date && record.DayStart <= query.Timestamp.AddHours(1));

                    // The last pass takes the latest candidate starting at or before the
                    // timestamp, on any date. For example, a day starting at 22:00 matches a 03:00
                    // timestamp the next morning.
                    if (match == null)
                    {
                        // Lastly, further buffer this - what if the original match is BEFORE the timestamp by some amount
                        match = possibleDates?.OrderBy(match => match.DayStart).LastOrDefault(match => match.DayStart <= query.Timestamp );
                    }
                    else
                    {
                        Log.Info($"LocalGetDutyDayQueryHandler - found a date match for {query.Timestamp} at {match.DayStart} but it might be after the start time." +
                        "This can happen if the HOS rules' day start or timezone changed or Daylight Saving Time issues.");
                    }

                    // Specifically this case really seems to only be a DateTime kind (utc vs. local) issue
                    if (match != null)
                    {
                        // Both later passes reach this warning, so a match from the one-hour pass
                        // logs both the info message and this warning.
                        Log.Warning($"LocalGetDutyDayQueryHandler - found a date match for {query.Timestamp} at {match.DayStart} but it might be after the start time." +
                            "This can happen if the HOS rules' day start or timezone changed.");

                        return match;
                    }

                }
                else
                {
                    return match;
                }

                // Reached only when no pass found a candidate.
                Log.Warning($"LocalGetDutyDayQueryHandler - Could not find matching duty day for {query.Timestamp}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"While searching for duty day {query?.Timestamp}");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DutyDayRecord>();
            }

            return null;
        }
    }
}
