/*
 * Serves a motor carrier's vehicle list from local storage, fetching it from the server only when
 * nothing is stored locally. GetMotorCarrierFleetAsync checks the local query first, then an
 * in-memory list of carrier ids known to have no vehicles, and only then queries online. An online
 * result is saved both as vehicles and, through IHosRulesService, as rules before the local store
 * is read again. SaveFleetAsync is the write path used when carrier data is refreshed, and it
 * records empty fleets in the in-memory list. The remaining methods are plain local lookups for a
 * single vehicle or for the current carrier's trailers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class MotorCarrierVehicleListService : IMotorCarrierVehicleListService
    {
        private readonly ICommandQueryRunner _runner;
        private readonly IDriverContextService _driverContextService;
        private readonly IHosRulesService _hosRulesService;
        /// <summary>
        /// Ids of carriers whose saved fleet was null or empty. The list lives only as long as this
        /// instance, nothing here removes entries, and it can hold duplicates, or 0 when the
        /// carrier was null.
        /// </summary>
        private List<int> _motorCarrierIdsWithoutVehicles = new List<int>();

        public MotorCarrierVehicleListService(ICommandQueryRunner runner, IDriverContextService driverContextService, IHosRulesService hosRulesService)
        {
            _runner = runner;
            _driverContextService = driverContextService;
            _hosRulesService = hosRulesService;
        }

        public Task<IEnumerable<IMotorCarrierVehicle?>?> GetCurrentMotorCarrierFleetAsync()
        {
            // Uses whatever carrier the driver context holds at call time; with none set, the
            // method below returns an empty list.
            return GetMotorCarrierFleetAsync(_driverContextService.CurrentMotorCarrier);
        }

        public async Task<IEnumerable<IMotorCarrierVehicle?>?> GetMotorCarrierFleetAsync(IMotorCarrier? carrier)
        {
            // A null carrier returns before any query runs, so the later null-conditional
            // fallbacks to 0 never apply in this method.
            if (carrier == null)
            {
                return Enumerable.Empty<IMotorCarrierVehicle>();
            }

            var query = new Query
                        {
                            MotorCarrierId = carrier?.Id ?? 0
                        };
            var results = await _runner.HandleLocalQuery<IGetMotorCarrierVehiclesQuery, IEnumerable<IMotorCarrierVehicle?>?>(query);

            // Any locally stored vehicle ends the lookup, so the server is asked only when the
            // local store has none.
            if (results != null && results.Any())
            {
                return results;
            }

            // Carriers that SaveFleetAsync recorded as fleetless return empty without an online
            // query, avoiding a server round trip for a carrier already known to have no vehicles.
            if (_motorCarrierIdsWithoutVehicles.Contains(query.MotorCarrierId))
            {
                return Enumerable.Empty<IMotorCarrierVehicle>();
            }

            var onlineResult = await _runner.HandleOnlineQuery<IGetMotorCarrierVehiclesQuery, IEnumerable<IMotorCarrierVehicleWithRules?>?>(query);
            // The online result is saved only when the runner reports it was not offline and it
            // holds at least one vehicle. Otherwise nothing is written, and the final query
            // re-reads the store that was found empty above.
            if (!onlineResult.IsOffine && onlineResult.Result?.Any() == true)
            {
                // Vehicles are stored first, then their rules, and the same vehicles-with-rules
                // list serves as the asset list of the save command.
                await _runner.HandleLocalCommand<ISaveMotorCarrierVehicleListCommand>(new SaveCommand
                                                                                      {
                                                                                          MotorCarrierId = carrier?.Id ?? 0,
                                                                                          Assets = onlineResult.Result
                                                                                      });

                await _hosRulesService.SaveAssetRules(onlineResult.Result);
            }

            // Returns the locally stored form rather than the online result, so callers receive
            // the same type whichever path ran.
            return await _runner.HandleLocalQuery<IGetMotorCarrierVehiclesQuery, IEnumerable<IMotorCarrierVehicle?>?>(query);
        }

        public async Task SaveFleetAsync(IMotorCarrier carrier, IEnumerable<IMotorCarrierVehicleWithRules?>? assets)
        {
            // A null or empty fleet is remembered, so later GetMotorCarrierFleetAsync calls skip
            // the server, but the save and the rule update below still run with that same input.
            if (assets == null || !assets.Any())
            {
                _motorCarrierIdsWithoutVehicles.Add(carrier?.Id ?? 0);
            }

            await _runner.HandleLocalCommand<ISaveMotorCarrierVehicleListCommand>(new SaveCommand
                                                                                  {
                                                                                      MotorCarrierId = carrier?.Id ?? 0,
                                                                                      Assets = assets
                                                                                  });

            await _hosRulesService.SaveAssetRules(assets);
        }

        public Task<IMotorCarrierVehicle?> GetDriverLogVehicle(int assetId)
        {
            var query = new GetMotorCarrierVehicleByIdQuery { AssetId = assetId };
            // Looks up one vehicle by asset id in local storage only, with no online fallback.
            return _runner.HandleLocalQuery<GetMotorCarrierVehicleByIdQuery, IMotorCarrierVehicle?>(query);
        }

        public Task<IEnumerable<IMotorCarrierAsset?>?> GetCurrentMotorCarrierTrailersAsync()
        {
            // With no current carrier the query asks for carrier id 0.
            var query = new GetMotorCarrierTrailersQuery
            {
                MotorCarrierId = _driverContextService.CurrentMotorCarrier?.Id ?? 0
            };

            return _runner.HandleLocalQuery<GetMotorCarrierTrailersQuery, IEnumerable<IMotorCarrierAsset?>?>(query);
        }

        private class Query : IGetMotorCarrierVehiclesQuery
        {
            public int MotorCarrierId { get; set; }
        }

        private class SaveCommand : ISaveMotorCarrierVehicleListCommand
        {
            public int MotorCarrierId { get; set; }
            public IEnumerable<IMotorCarrierAsset?>? Assets { get; set; }
        }
    }
}
