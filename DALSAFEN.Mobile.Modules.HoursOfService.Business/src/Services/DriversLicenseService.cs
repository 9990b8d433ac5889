/*
 * Keeps driver's-license records for the current driver and co-driver, merging a server list with
 * licenses entered on the device. New entries go into a local cache first. A sync then fetches the
 * server list, stores it locally and uploads each cached entry, purging it only after the server
 * accepts it. After saving, the service looks for the stored record that matches what was entered
 * and makes it the current license in the driver context. License types are cached locally and
 * fetched again once the cache is older than MaxTypeListCacheAge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DriversLicenseService : IDriversLicenseService
    {
        /// <summary>
        /// Compared against the type cache's Timestamp: a cache written 4 days ago exceeds the
        /// 3-day default and triggers an online fetch.
        /// </summary>
        public TimeSpan MaxTypeListCacheAge { get; set; } = TimeSpan.FromDays(3);
        /// <summary>
        /// Passed with the driver id to PurgeDriversLicenseCommand on every successful sync.
        /// </summary>
        public TimeSpan MaxLicenseCacheAge { get; set; } = TimeSpan.FromDays(30);
        private readonly IDriverContextService _driverContextService;
        private readonly IStateListService _stateListService;
        private readonly ICommandQueryRunner _commandQueryRunner;

        public DriversLicenseService(IDriverContextService driverContextService, IStateListService stateListService, ICommandQueryRunner commandQueryRunner)
        {
            _driverContextService = driverContextService;
            _stateListService = stateListService;
            _commandQueryRunner = commandQueryRunner;
        }

        public Task<IEnumerable<IDriversLicense>> GetDriversLicenses() => GetAndSyncDriversLicenses(_driverContextService.CurrentDriver);
        public Task<IEnumerable<IDriversLicense>> GetCoDriversLicenses() => GetAndSyncDriversLicenses(_driverContextService.CurrentCoDriver);

        /// <summary>
        /// First caches the entry and tries a sync, then syncs again to find and assign it. It
        /// returns false when nothing matches, even though the cached entry was saved.
        /// </summary>
        public async Task<bool> SetDriversLicenseAsync(string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, DateTime expiration)
        {
            await SaveCachedLicenseAsync(
                driver: _driverContextService.CurrentDriver,
                driversLicenseNumber: driversLicenseNumber,
                issuingState: issuingState,
                driverLicenseType: driverLicenseType,
                expiration: expiration);

            return await AssignDriversLicenseIfCurrent(
                isCoDriver: false,
                driver: _driverContextService.CurrentDriver,
                driversLicenseNumber: driversLicenseNumber,
                issuingState: issuingState,
                driverLicenseType: driverLicenseType,
                expiration: expiration);
        }

        public async Task<bool> SetCoDriversLicenseAsync(string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, DateTime expiration)
        {
            await SaveCachedLicenseAsync(
                driver: _driverContextService.CurrentCoDriver,
                driversLicenseNumber: driversLicenseNumber,
                issuingState: issuingState,
                driverLicenseType: driverLicenseType,
                expiration: expiration);

            return await AssignDriversLicenseIfCurrent(
                isCoDriver: true,
                driver: _driverContextService.CurrentCoDriver,
                driversLicenseNumber: driversLicenseNumber,
                issuingState: issuingState,
                driverLicenseType: driverLicenseType,
                expiration: expiration);
        }

        /// <summary>
        /// Returns null when no type list has ever been cached and the online fetch also failed.
        /// </summary>
        public async Task<IEnumerable<IHasDisplayNameAndId>> GetAvailableDriverLicenseTypes()
        {
            await RefreshDriverLicenseTypesCacheIfNeeded();
            var driverLicenseList = await _commandQueryRunner.HandleLocalQuery<GetDriverLicenseTypesQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>>(new GetDriverLicenseTypesQuery());
            return driverLicenseList?.Value;
        }

        public async Task RefreshDriverLicenseTypesCacheIfNeeded()
        {
            GetDriverLicenseTypesQuery query = new GetDriverLicenseTypesQuery();
            var cachedDriverLicenseTypes = await _commandQueryRunner.HandleLocalQuery<GetDriverLicenseTypesQuery, IDatedCache<IEnumerable<IHasDisplayNameAndId>>>(query);
            // A missing cache or a stale one triggers a fetch. If the server returns nothing, the
            // stale list is kept and still served.
            if (cachedDriverLicenseTypes is null || DateTimeOffset.Now - cachedDriverLicenseTypes.Timestamp > MaxTypeListCacheAge)
            {
                var onlineResult = await _commandQueryRunner.HandleOnlineQuery<GetDriverLicenseTypesQuery, IEnumerable<IHasDisplayNameAndId>>(query);
                if (onlineResult?.Result is not null)
                {
                    await _commandQueryRunner.HandleLocalCommand(new SaveDriverLicenseTypesCacheCommand
                    {
                        DriverLicenseTypes = onlineResult?.Result,
                        Timestamp = DateTimeOffset.Now,
                    });
                }
            }
        }

        /// <summary>
        /// Each cached license is uploaded on its own, and only accepted ones are purged, so failed
        /// uploads stay cached for the next sync. Type and state are resolved by id against the
        /// current lists; an id with no match goes up as null.
        /// </summary>
        private async Task UploadAndPurgeCachedLicenses(IEnumerable<IDriversLicense> cachedLicenses, IDriver driver)
        {
            if (cachedLicenses?.Any() == true)
            {
                var types = await GetAvailableDriverLicenseTypes();
                var states = await _stateListService.GetStateListAsync();

                SaveDriverLicenseCommand saveCommand = null;
                foreach (var license in cachedLicenses)
                {
                    saveCommand = new SaveDriverLicenseCommand
                    {
                        Driver = driver,
                        DriverLicenseType = types?.FirstOrDefault(t => t.Id == license.TypeId.ToString()),
                        DriversLicenseNumber = license.Number,
                        Expiration = license.ExpirationDate,
                        IssuingState = states?.FirstOrDefault(s => s.Id == license.State),
                    };

                    if ((await _commandQueryRunner.HandleOnlineCommand(saveCommand))?.IsSuccessful == true)
                    {
                        PurgeCachedDriverLicense purgeCachedDriverLicense = new PurgeCachedDriverLicense(license);
                        await _commandQueryRunner.HandleLocalCommand(purgeCachedDriverLicense);
                    }
                }
            }
        }

        private async Task<IEnumerable<IDriversLicense>> GetAndSyncDriversLicenses(IDriver driver)
        {
            // A missing driver or co-driver yields an empty list without touching storage or the
            // server.
            if (driver is null)
            {
                return Enumerable.Empty<IDriversLicense>();
            }

            GetCachedDriversLicenseQuery cachedLicensesQuery = new GetCachedDriversLicenseQuery(driver?.Id ?? 0);
            // This snapshot is taken before any upload or purge, and it is the one merged into the
            // result.
            var localCachedLicenses = await _commandQueryRunner.HandleLocalQuery<GetCachedDriversLicenseQuery, IEnumerable<IDriversLicense>>(cachedLicensesQuery);

            GetDriversLicensesQuery query = new GetDriversLicensesQuery(driver);
            var result = await _commandQueryRunner.HandleOnlineQuery<GetDriversLicensesQuery, IEnumerable<IDriversLicense>>(query);

            // When the server query fails or the driver has no token, nothing is purged, saved or
            // uploaded, and only local data is returned.
            if (result?.IsSuccessful == true)
            {
                if (!string.IsNullOrEmpty(driver?.Token))
                {
                    // Old records are purged before the fresh server list is saved, then pending
                    // cached entries are pushed.
                    await _commandQueryRunner.HandleLocalCommand(new PurgeDriversLicenseCommand(cachedLicensesQuery.DriverId, MaxLicenseCacheAge));
                    await _commandQueryRunner.HandleLocalCommand(new SaveDriversLicenseListCommand(result.Result));
                    if (localCachedLicenses?.Any() == true)
                    {
                        await UploadAndPurgeCachedLicenses(localCachedLicenses, driver);
                    }
                }
            }

            // The local store is read even when offline. Because the pre-sync snapshot is
            // appended, a license uploaded during this call still appears through it.
            var driversLicenses = await _commandQueryRunner.HandleLocalQuery<GetDriversLicensesQuery, IEnumerable<IDriversLicense>>(query);
            return Enumerable.Empty<IDriversLicense>()
                .Concat(driversLicenses)
                .Concat(localCachedLicenses);
        }

        private async Task SaveCachedLicenseAsync(IDriver driver, string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, DateTime expiration)
        {
            SaveDriverLicenseCommand saveCommand = new SaveDriverLicenseCommand
            {
                Driver = driver,
                DriverLicenseType = driverLicenseType,
                DriversLicenseNumber = driversLicenseNumber,
                Expiration = expiration,
                IssuingState = issuingState,
            };

            // Saved locally before the sync so the entry survives an upload failure; the sync's
            // result is discarded here.
            await _commandQueryRunner.HandleLocalCommand(saveCommand);
            await GetAndSyncDriversLicenses(driver);
        }

        /// <summary>
        /// The search runs over the synced and cached licenses together. A match on number,
        /// operator id, state, expiration and numeric type becomes the current license.
        /// </summary>
        private async Task<bool> AssignDriversLicenseIfCurrent(bool isCoDriver, IDriver driver, string driversLicenseNumber, IHasDisplayNameAndId issuingState, IHasDisplayNameAndId driverLicenseType, DateTime expiration)
        {
            // Type ids must parse as integers: an id of "2" matches licenses with TypeId 2, while
            // a non-numeric id returns false without syncing.
            if (int.TryParse(driverLicenseType?.Id,out int typeId))
            {
                var currentAvailableCachedLicenses = await GetAndSyncDriversLicenses(driver);
                if (currentAvailableCachedLicenses?.FirstOrDefault(license => license.Number == driversLicenseNumber
                        && license.OperatorId == driver?.Id
                        && license.State == issuingState?.Id
                        && license.ExpirationDate == expiration
                        && license.TypeId == typeId)
                    is IDriversLicense driversLicense)
                {
                    if (!isCoDriver)
                    {
                        _driverContextService.SetCurrentDriverLicense(driversLicense);
                    }
                    else
                    {
                        _driverContextService.SetCurrentCoDriverLicense(driversLicense);
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
