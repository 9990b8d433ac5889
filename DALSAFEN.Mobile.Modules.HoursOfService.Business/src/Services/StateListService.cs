/*
 * Serves the list of states from a local dated cache and refills that cache from an online query
 * when it is missing or older than a configurable age. Reads always refresh first and then read
 * back from the local cache, so callers only ever see cached data. When the online query yields
 * nothing, the existing cache, stale or not, is kept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class StateListService : IStateListService
    {
        /// <summary>
        /// Settable age limit, three days by default, compared against the cache timestamp on each
        /// refresh check.
        /// </summary>
        public TimeSpan MaxCacheAge { get; set; } = TimeSpan.FromDays(3);

        /// <summary>
        /// Parameterless query object passed to both the online and local handlers.
        /// </summary>
        private class StateListQuery : IGetStateListQuery
        {
        }

        /// <summary>
        /// Carries the fetched list and the time it was saved, which later drives the age check.
        /// </summary>
        private class StateListQueryUpdateCommand : ISaveStateListCacheCommand
        {
            public IEnumerable<IHasDisplayNameAndId> StateList { get; set; }
            public DateTimeOffset Timestamp { get; set; }
        }

        private readonly IOnlineQueryHandler<IGetStateListQuery, IEnumerable<IHasDisplayNameAndId>> _onlineQueryHandler;
        private readonly ILocalQueryHandler<IGetStateListQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>> _localCacheQueryHandler;
        private readonly ILocalCommandHandler<ISaveStateListCacheCommand> _localUpdateCacheHandler;
        public StateListService(IOnlineQueryHandler<IGetStateListQuery, IEnumerable<IHasDisplayNameAndId>> onlineQueryHandler, 
            ILocalQueryHandler<IGetStateListQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>> localCacheQueryHandler, 
            ILocalCommandHandler<ISaveStateListCacheCommand> localUpdateCacheHandler)
        {
            _onlineQueryHandler = onlineQueryHandler;
            _localCacheQueryHandler = localCacheQueryHandler;
            _localUpdateCacheHandler = localUpdateCacheHandler;
        }

        /// <summary>
        /// Returns null when no cache exists and the online fetch produced no result.
        /// </summary>
        public async Task<IEnumerable<IHasDisplayNameAndId>> GetStateListAsync()
        {
            await RefreshStateListCacheIfNeeded();
            return (await _localCacheQueryHandler.HandleAsync(new StateListQuery()))?.Value;
        }

        public async Task RefreshStateListCacheIfNeeded()
        {
            var local = await _localCacheQueryHandler.HandleAsync(new StateListQuery());

            // With the default limit, a cache saved four days ago exceeds three days and triggers
            // a fetch; one saved two days ago is reused.
            if (local == null || DateTimeOffset.Now - local.Timestamp > MaxCacheAge)
            {
                var online = await _onlineQueryHandler.HandleAsync(new StateListQuery());

                // Saves only a non-null online result, stamped with the save time rather than the
                // earlier check time.
                if(online?.Result != null)
                    await _localUpdateCacheHandler.HandleAsync(new StateListQueryUpdateCommand
                        { StateList = online?.Result,
                          Timestamp = DateTimeOffset.Now });
            }
        }

    }
}
