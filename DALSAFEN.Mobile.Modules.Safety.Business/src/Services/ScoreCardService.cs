using System;
using Xamarin.CommunityToolkit.Core;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Mobile.Modules.Safety.Common.Queries;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace DALSAFEN.Mobile.Modules.Safety.Business.Services
{
    /// <summary>
    /// Returns a driver's scorecard per date range, reading the local cache while it is fresh and
    /// otherwise fetching online and saving the result locally.
    /// </summary>
    class ScoreCardService : IScoreCardService
    {
        readonly ISecurityContextAccessor _securityContextAccessor;

        readonly ICommandQueryRunner _commandQueryRunner;

        protected ISaveEntityCommandHandler<IGetSafetyScoreByUserQuery, ICombinedScoreCard> _localSaveHandler;

        #region Constructor

        public ScoreCardService(ISecurityContextAccessor securityContextAccessor, ICommandQueryRunner runner, 
            ISaveEntityCommandHandler<IGetSafetyScoreByUserQuery, ICombinedScoreCard> saveHandler)
        {
            _securityContextAccessor = securityContextAccessor;
            _commandQueryRunner = runner;
            _localSaveHandler = saveHandler;
        }

        #endregion

        #region Private vars

        /// <summary>
        /// Local data older than this (measured against GetNow) triggers an online query.
        /// </summary>
        public TimeSpan MaxCacheAge { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// Queries spanning less than this return null. The Today window is one day minus 1 ms,
        /// which clears 23 hours.
        /// </summary>
        public TimeSpan MinDateRange { get; set; } = TimeSpan.FromHours(23);

        /// <summary>
        /// Every date and cache-age calculation uses this clock, so replacing it shifts all windows
        /// together.
        /// </summary>
        public Func<DateTimeOffset> GetNow { get; set; } = () => DateTimeOffset.Now;

        /// <summary>
        /// After this wait the query still runs, without holding the range's semaphore.
        /// </summary>
        public TimeSpan MaxWaitForExistingOnlineQuery { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// One single-slot semaphore per range, so at most one query per range holds the slot.
        /// Ranges not listed here would throw on lookup.
        /// </summary>
        private Dictionary<DateRange, SemaphoreSlim> _queryTasks = new Dictionary<DateRange, SemaphoreSlim>()
        {
            { DateRange.Today, new SemaphoreSlim(1, 1) },
            { DateRange.ThisWeek, new SemaphoreSlim(1, 1) },
            { DateRange.ThisMonth, new SemaphoreSlim(1, 1) },
            { DateRange.ThisQuarter, new SemaphoreSlim(1, 1) },
        };

        #endregion

        #region Public functions

        public Task DownloadAsync()
        {
            // Download safety score data for each date range concurrently
            return Task.WhenAll(
                GetSafetyScoreEventsAsync(DateRange.Today),
                GetSafetyScoreEventsAsync(DateRange.ThisWeek),
                GetSafetyScoreEventsAsync(DateRange.ThisMonth),
                GetSafetyScoreEventsAsync(DateRange.ThisQuarter)
                );
        }

        /// <summary>
        /// Retrieves a list of infractions for a specified date range.
        /// This function checks if the necessary data is available in the local cache;
        /// if not, it fetches the data from an online source and updates the cache.
        /// </summary>
        /// <param name="range">The specified range of dates to retrieve infraction data for.</param>
        /// <returns>An enumerable of INamedCount, where each object represents an infraction type and its associated count within the given date range.
        /// If no data is available, the method may return null or an empty collection.</returns>
        public async Task<IEnumerable<INamedCount>> GetSafetyScoreEventsAsync(DateRange range)
        {
            // Null when the window is too short, or when there is neither cached nor online data.
            return (await GetCombinedScoreCardAsync(range))?.Infractions;
        }

        /// <summary>
        /// Retrieves a list of safety score over periods (range) of time.
        /// </summary>
        /// <param name="range">The specific date range for which the safety metrics are requested.</param>
        public async Task<IEnumerable<INamedCount>> GetSafetyScoreTrendingAsync(DateRange range)
        {
            return (await GetCombinedScoreCardAsync(range))?.MonthlyScores;
        }

        public async Task<IScoreCard> GetScoreCardAsync(DateRange range)
        {
            return await GetCombinedScoreCardAsync(range);
        }

        public async Task<bool> CheckIfScoreCardExists()
        {
            // Checks the widest range first and stops at the first non-null card.
            return (await GetScoreCardAsync(DateRange.ThisQuarter) ?? 
                await GetScoreCardAsync(DateRange.ThisMonth) ?? 
                await GetScoreCardAsync(DateRange.ThisWeek) ?? 
                await GetScoreCardAsync(DateRange.Today)) 
                != null;
        }

        public async Task<ICombinedScoreCard> GetCombinedScoreCardAsync(DateRange range)
        {
            var query = CreateQuery(range);

            // Only query if not too small (window is [start, end))
            if (query.EndingOn - query.StartingOn < MinDateRange)
            {

                return null;
            }

            Log.Debug($"{nameof(ScoreCardService)} | Starting query for {range} - available concurrent attempts: {_queryTasks[range].CurrentCount}");

            // A timeout only logs, and the lookup continues without holding the range's slot.
            var enteredSemaphore = await _queryTasks[range].WaitAsync(MaxWaitForExistingOnlineQuery);
            if (!enteredSemaphore)
            {
                Log.Debug($"{nameof(ScoreCardService)} | Timed out waiting for previous run of {range}");

                // We don't give up here - if we have no data and aren't online, the default
                //  data (already showing) stays and is replaced once it can be loaded
            }

            var localResult = await _commandQueryRunner.HandleLocalQuery<IGetSafetyScoreByUserQuery, ICombinedScoreCard>(query);

            // A missing entry and a stale entry are both refreshed.
            if (localResult == null || (GetNow() - localResult.LastUpdated_UTC) > MaxCacheAge)
            {
                Log.Debug($"{nameof(ScoreCardService)} | Local data for {range} is not valid, starting online query");

                // Data is either missing or too old => get new data
                var onlineResult = await _commandQueryRunner.HandleOnlineQuery<IGetSafetyScoreByUserQuery, ICombinedScoreCard>(query);

                // A failed or null online result keeps localResult, possibly stale or null, so the
                // caller still gets the older data.
                if (onlineResult?.IsSuccessful ?? false)
                {
                    Log.Verbose($"{nameof(ScoreCardService)} | Online data for {range} is valid, saving locally");

                    // Save the data in the local database
                    await _localSaveHandler.SaveEntityAsync(query, onlineResult.Result);

                    localResult = onlineResult.Result;
                }
                else
                {
                    Log.Warning($"{nameof(ScoreCardService)} | Online data for {range} is not valid");
                }
            }
            else
            {
                Log.Debug($"{nameof(ScoreCardService)} | Local cache value for {range} is valid");
            }

            // Release the task for the next attempt at running (only when this call holds it, so a
            // timed-out call cannot free the slot of the query still running)
            if (enteredSemaphore)
            {
                try 
                {
                    _queryTasks[range].Release();

                    Log.Debug($"{nameof(ScoreCardService)} | Completed query for {range}");
                }
                catch(Exception ex)
                {
                    // We don't want to crash the app for this
                    Log.Error(ex);
                }
            }

            return localResult;
        }

        #endregion

        #region Private query creation


        private class SafetyScoreEventByUserQuery : IGetSafetyScoreByUserQuery
        {
            public int UserID { get; set; }

            public DateTime StartingOn { get; set; }

            public DateTime EndingOn { get; set; }

            public DateRange DateRange { get; set; }
        }

        public IGetSafetyScoreByUserQuery CreateQuery(DateRange range)
        {
            var now = GetNow();

            var start = now;
            var end = now;

            // Yesterday's last millisecond. Every window ends no later than this, so today's
            // partial data is never requested.
            var limit = now.Date.AddMilliseconds(-1);

            // In order to stay up to date with time, we query [start, end) 
            //  where end is carefully computed to land - but not exceed the last 
            //  millisecond of the previous day (in whatever timezone we're in 
            //  at query time).  This is to avoid having to compute intervals
            //  on the server side which has no knowledge of how the
            //  user measures time

            if (range == DateRange.Today)
            {
                start = now.Date.AddDays(-1);

                // The end of the previous day (not midnight)
                end = now.Date.AddMilliseconds(-1);
            }
            else if (range == DateRange.ThisWeek)
            {
                // integer from 0 to 6, Sunday is 0 - we want most recent sunday
                start = now.Date.AddDays(-(int)now.DayOfWeek);
                // add a full week
                end = start.Date.AddDays(7);
            }
            else if (range == DateRange.ThisMonth)
            {
                // first of the month
                start = now.Date.AddDays(1-now.Day);
                // next month's first day
                end = start.Date.AddMonths(1);
            }
            else if (range == DateRange.ThisQuarter)
            {
                // 1,2,3,4
                int quarterNumber = (now.Month - 1) / 3 + 1;

                // 1,4,7,10
                start = new DateTime(now.Year, (quarterNumber - 1) * 3 + 1, 1);
                // The end is always beyond yesterday within the current quarter, so the clamp
                // below always replaces it.
                end = start.Date.AddMonths(3);
            }

            // Clamp the end to the last millisecond before the current day
            if (end > limit)
            {
                // On a Monday the week window becomes Sunday 00:00 to Sunday 23:59:59.999.
                end = limit;
            }

            // With no signed-in user the query carries UserID 0. The start keeps only its date,
            // and the end drops its offset.
            var query = new SafetyScoreEventByUserQuery()
            {
                UserID = _securityContextAccessor?.User?.Id ?? 0,
                StartingOn = start.Date,
                EndingOn = end.DateTime,
                DateRange = range
            };

            return query;
        }

        #endregion
    }
}
