/*
 * Supplies the motor carriers available to the signed-in user from a local cache, optionally
 * refreshing that cache from the server first, and stores one chosen carrier as an application
 * property. A refresh saves the online carrier list locally and then passes each carrier's assets
 * to IMotorCarrierVehicleListService, so that service caches its fleet too. The returned list
 * comes from the local query in every case, never straight from the online result.
 * StartListeningForChanges hooks the session-changed event, so a refresh runs whenever a session
 * becomes active for a user with hours-of-service access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class MotorCarrierListService : IMotorCarrierListService
    {
        /// <summary>
        /// SetCachedMotorCarrier saves and GetCachedMotorCarrier loads the selected carrier under
        /// this key, so both must use it. Internal visibility lets other types in the assembly
        /// address the same entry.
        /// </summary>
        internal const string CACHED_MOTOR_CARRIER_KEY =
            "DALSAFEN.Mobile.Modules.HoursOfService.Business.Services.MotorCarrierListService.CachedMotorCarrier";
        
        private readonly ISecurityContextAccessor _securityContextAccessor;
        /// <summary>
        /// The online handler returns carriers together with their assets, while the local handler
        /// returns plain carriers. The assets are used only during a refresh, to seed the vehicle
        /// cache.
        /// </summary>
        private readonly IOnlineQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrierWithAssets?>?> _onlineQueryHandler;
        private readonly ILocalQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrier?>?> _localCacheQueryHandler;
        private readonly ILocalCommandHandler<ISaveMotorCarrierListCommand> _localUpdateCacheHandler;
        private readonly IApplicationPropertiesManager<DomainMotorCarrier> _motorCarrierPropertyManager;
        private readonly IMapper _mapper;

        private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;

        public MotorCarrierListService(ISecurityContextAccessor securityContextAccessor,
            IOnlineQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrierWithAssets?>?> onlineQueryHandler,
            ILocalQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrier?>?> localCacheQueryHandler,
            ILocalCommandHandler<ISaveMotorCarrierListCommand> localUpdateCacheHandler,
            IApplicationPropertiesManager<DomainMotorCarrier> motorCarrierPropertyManager, 
            IMapper mapper, 
            IMotorCarrierVehicleListService motorCarrierVehicleListService)
        {
            _securityContextAccessor = securityContextAccessor;
            _onlineQueryHandler = onlineQueryHandler;
            _localCacheQueryHandler = localCacheQueryHandler;
            _localUpdateCacheHandler = localUpdateCacheHandler;
            _motorCarrierPropertyManager = motorCarrierPropertyManager;
            _mapper = mapper;
            _motorCarrierVehicleListService = motorCarrierVehicleListService;
        }

        public async Task<IEnumerable<IMotorCarrier>?> GetAvailableMotorCarriersAsync(bool refreshFromRemote = false)
        {
            // A missing accessor or user gives UserId 0, and that value is still sent to the
            // handlers.
            var query = new MotorCarrierListQuery
                        {
                            UserId = _securityContextAccessor?.User?.Id ?? 0
                        };

            if (refreshFromRemote)
            {
                var onlineResult = await _onlineQueryHandler.HandleAsync(query);
                // A null response, a null Result or an empty list leaves the existing cache
                // untouched, so the method then returns the previously cached carriers.
                if (onlineResult?.Result?.Any() ?? false)
                {
                    // The carrier list is saved and awaited before any fleet is written, so the
                    // final local query below already sees it.
                    await _localUpdateCacheHandler.HandleAsync(new SaveMotorCarrierListCommand
                                                                      {
                                                                          MotorCarriers = onlineResult.Result,
                                                                          UserId = _securityContextAccessor?.User?.Id ?? 0
                                                                      });

                    // Fleets are saved one carrier at a time. A carrier with no assets is passed
                    // too, which lets the vehicle service record it as having none and skip later
                    // online lookups for it.
                    foreach (var carrier in onlineResult.Result)
                    {
                        await _motorCarrierVehicleListService.SaveFleetAsync(carrier, carrier.Assets);
                    }
                }
            }

            // Reads back from the local cache even after a refresh, so callers get the stored form
            // of the data even when the online call returned nothing.
            return await _localCacheQueryHandler.HandleAsync(query);
        }

        public async Task<IMotorCarrier?> GetCachedMotorCarrier()
        {
            // Loads whatever SetCachedMotorCarrier last stored under the shared key.
            return await _motorCarrierPropertyManager.LoadAsync(CACHED_MOTOR_CARRIER_KEY);
        }

        public async Task SetCachedMotorCarrier(IMotorCarrier? carrier)
        {
            // Mapped to DomainMotorCarrier because the property manager is typed to that class; a
            // null carrier is handed to the mapper unchanged.
            var map = _mapper.Map<DomainMotorCarrier>(carrier);
            await _motorCarrierPropertyManager.SaveAsync(CACHED_MOTOR_CARRIER_KEY, map);
        }

        public void StartListeningForChanges()
        {
            // Each call adds another subscription, and each subscription runs its own refresh on
            // every session change.
            _securityContextAccessor.ActiveSessionChanged += async(sender, args) =>
                                                             {
                                                                 // Refreshes only when the session is active and the
                                                                 // user has hours-of-service access, so a sign-out or
                                                                 // a user without that access triggers nothing.
                                                                 if (_securityContextAccessor.IsActiveSession() && Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
                                                                 {
                                                                     await GetAvailableMotorCarriersAsync(refreshFromRemote: true);
                                                                 }
                                                             };
        }

        /// <summary>
        /// Private implementation of the query contract, carrying only the user id that the online
        /// and local handlers read.
        /// </summary>
        private class MotorCarrierListQuery : IGetMotorCarrierListQuery
        {
            public int UserId { get; set; }
        }

        /// <summary>
        /// Command payload carrying the online carriers to cache for the given user.
        /// </summary>
        private class SaveMotorCarrierListCommand : ISaveMotorCarrierListCommand
        {
            public IEnumerable<IMotorCarrier?>? MotorCarriers { get; set; }
            public int UserId { get; set; }
        }
    }
}
