/*
 * Picks the hours-of-service rule set that applies right now and uses it for time zone conversion
 * and duty-day dates. A vehicle rule set wins over a driver rule set, and a driver rule set wins
 * over a default built from the device's local time zone. Driver rules load from local storage and
 * are fetched online until one fetch succeeds in this instance, and again when expired or forced;
 * a successful fetch replaces the stored copy. Session changes and vehicle changes, wired in the
 * constructor, trigger reloads. Each possible rule change notifies subscribers and dispatches
 * download requests for the inspection templates the rule names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// Also serves as a purge-history service through PurgeHistory, which deletes stored dated rule
    /// records by age.
    /// </summary>
    internal class HosRulesService : IHosRulesService, IPurgeHistoryService
    {
        #region Constructor

        public HosRulesService(IDriverContextService driverContextService,
                               IVehicleContextService vehicleContextService,
                               ISecurityContextAccessor securityContextAccessor,
                               IDutyDayService dutyDayService,
                               IMessageDispatcher messageDispatcher,
                               ICommandQueryRunner commandQueryRunner)
        {
            _driverContextService = driverContextService;
            _vehicleContextService = vehicleContextService;
            _securityContextAccessor = securityContextAccessor;
            _dutyDayService = dutyDayService;
            _messageDispatcher = messageDispatcher;
            _commandQueryRunner = commandQueryRunner;

            // Built once per instance, so the fallback keeps the local time zone seen at
            // construction.
            _defaultHosRuleSet = GenerateDefaultRuleSet();

            // On a session change the current driver's cached rules are marked expired, and rules
            // are refetched when the new session allows it.
            _securityContextAccessor.ActiveSessionChanged += async (sender, e) => await InvalidateDriverRuleCache(_driverContextService?.CurrentDriver);
            _vehicleContextService.CurrentVehicleChanged += OnCurrentVehicleChanged;
        }

        #endregion Constructor


        #region Public Properties

        /// <summary>
        /// PurgeHistory uses this as its cutoff: stored rule records older than now minus 30 days
        /// are deleted.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(30);
        /// <summary>
        /// IsExpired treats a cached rule set older than this as stale, so by default rules are
        /// refetched after one day.
        /// </summary>
        internal TimeSpan MaxLocalCacheAge { get; set; } = TimeSpan.FromDays(1);

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised by OnEffectiveRuleChanged after each driver refresh and after a vehicle change
        /// that reloads vehicle rules.
        /// </summary>
        public event Action EffectiveRuleChanged;

        #endregion

        #region Public Methods

        public IHosRuleSet GetCurrentRuleSet()
        {
            // Expiry is not checked here, so an expired cache is still used until it is replaced.
            // The default is never null, so the result is never null.
            return _vehicleRuleSet?.Value ??
                   _driverRuleSet?.Value ??
                   _defaultHosRuleSet;
        }

        /// <summary>
        /// Uses the same precedence as GetCurrentRuleSet, so inspection requirements always come
        /// from the rule set in force.
        /// </summary>
        public IHosRequiredInspections GetRequiredInspections()
        {
            return _vehicleRuleSet?.Value ??
                   _driverRuleSet?.Value ??
                   _defaultHosRuleSet;
        }

        public DateTimeOffset ConvertToRuleTimeZone(DateTimeOffset timestamp)
        {
            // Falls back to the device zone when the rule set has no zone.
            var timeZoneInfo = GetCurrentRuleSet()?.TimeZoneInfo ?? TimeZoneInfo.Local;
            var timestampUtc = timestamp.ToUniversalTime().DateTime;
            var timestampInRuleTimezone = TimeZoneInfo.ConvertTimeFromUtc(timestampUtc, timeZoneInfo);
            // Keeps the same instant but shows it in the rule zone, e.g. 12:00+00:00 with a fixed
            // UTC-5 zone gives 07:00-05:00.
            return new DateTimeOffset(timestampInRuleTimezone, timeZoneInfo.GetUtcOffset(timestampInRuleTimezone));
        }

        public async Task RefreshRuleSetIfNeeded(bool forceRefresh = false)
        {
            await RefreshDriverRulesIfNeededAsync(_driverContextService.CurrentDriver, forceRefresh);
        }

        public async Task RefreshDriverRulesIfNeededAsync(IDriver driver, bool forceRefresh)
        {
            if (driver == null)
            {
                Log.Verbose("HosRulesService.RefreshDriverRulesIfNeededAsync requested rules for NULL driver");
                return;
            }

            // The cache may hold another driver's rules, so the id must match as well as be fresh.
            if (driver.Id == _driverRuleSet?.Value?.OperatorId && !IsExpired(_driverRuleSet) && !forceRefresh)
                return;

            var driverQuery = new GetHosRuleByDriverQuery { Driver = driver };
            // The local result replaces the cache even when it is null.
            _driverRuleSet = await _commandQueryRunner.HandleLocalQuery<GetHosRuleByDriverQuery, IDatedCache<IHosRuleSetWithInspectionTemplateIds>>(driverQuery);
            Log.Debug("Found USER ruleset locally: " + _driverRuleSet?.Value?.Name);

            // The flag is set only after a successful fetch, so a failed online attempt is retried
            // on the next call.
            if (!_hasRefreshedDriverRulesThisLaunch || IsExpired(_driverRuleSet) || forceRefresh)
            {
                var onlineResult = await _commandQueryRunner.HandleOnlineQuery<GetHosRuleByDriverQuery, IHosRuleSetWithInspectionTemplateIds>(driverQuery);
                if (onlineResult?.IsSuccessful ?? false)
                {
                    // The stored copy is purged before the save, so one fresh record with the
                    // current timestamp remains for this driver.
                    await _commandQueryRunner.HandleLocalCommand(new PurgeDatedHosRuleByDriverCommand { Driver = driver });
                    await _commandQueryRunner.HandleLocalCommand(new SaveDatedHosRuleByDriverCommand { Driver = driver, RuleSet = onlineResult.Result, Timestamp = DateTimeOffset.UtcNow });

                    _driverRuleSet = new DatedCache<IHosRuleSetWithInspectionTemplateIds> { Value = onlineResult.Result, Timestamp = DateTimeOffset.UtcNow };
                    _hasRefreshedDriverRulesThisLaunch = true;
                    Log.Debug("Successfully refreshed USER ruleset: Currently using " + _driverRuleSet.Value?.Name);
                }
            }

            // Raised even when the online fetch was skipped or failed, because the local load may
            // have changed the rules.
            OnEffectiveRuleChanged();
        }

        public async Task SaveAssetRules(IEnumerable<IMotorCarrierVehicleWithRules> assetsWithRules)
        {
            if (assetsWithRules is null)
                return;

            // Each vehicle's stored rules are purged first, so a vehicle with no AssetRules ends
            // up with none stored. The in-memory vehicle cache is not touched here.
            foreach (var vehicle in assetsWithRules)
            {
                if (vehicle == null)
                    continue;

                await _commandQueryRunner.HandleLocalCommand(new PurgeDatedHosRuleByVehicleCommand(vehicle));

                if (vehicle.AssetRules != null)
                {
                    await _commandQueryRunner.HandleLocalCommand(new SaveDatedHosRuleByVehicleCommand
                    {
                        Vehicle = vehicle,
                        RuleSet = vehicle.AssetRules,
                        Timestamp = DateTimeOffset.UtcNow
                    });
                }
            }
        }

        public async Task PurgeHistory()
        {
            // E.g. with the default of 30 days, running on the 31st sets the cutoff to the 1st at
            // the same time of day.
            var purgeTo = DateTimeOffset.Now.Subtract(MaxHistoryAge);

            var purgeByDateCommand = new PurgeDatedHosRuleByDateCommand(purgeTo);
            await _commandQueryRunner.HandleLocalCommand(purgeByDateCommand);
        }

        public async Task<TimeSpan> GetDayStartTimeAsync(DateTime? date = null)
        {
            // With no date given, the device's local date is used.
            var dutyDay = await _dutyDayService.GetDutyDayAsync(date ?? DateTime.Now.Date);
            if (dutyDay != null)
            {
                var ruleSet = GetCurrentRuleSet();
                // Only the time of day of the duty day's actual start, as seen in the rule zone,
                // is returned.
                return TimeZoneInfo.ConvertTime(dutyDay.DayStart, ruleSet.TimeZoneInfo).TimeOfDay;
            }
            else
            {
                // With no recorded duty day, the rule's configured start applies.
                return GetCurrentRuleSet().DayStartTime;
            }
        }

        public async Task<DateTime> GetDutyDateAsync(DateTimeOffset timestamp)
        {
            //Get current rule set here so middle of log rule changes don't compromise date calc
            var timestampInRulesTimezone = TimeZoneInfo.ConvertTime(timestamp, GetCurrentRuleSet().TimeZoneInfo);

            // Example: day start 06:00, timestamp 04:30 on the 10th in rule time gives duty date
            // the 9th, while exactly 06:00 gives the 10th because the check uses <=.
            if (await GetDayStartTimeAsync(timestampInRulesTimezone.Date) <= timestampInRulesTimezone.TimeOfDay)
            {
                return timestampInRulesTimezone.Date;
            }
            else
            {
                return timestampInRulesTimezone.Date.AddDays(-1);
            }
        }

        public async Task<DateTimeOffset> GetDutyDayStartForEvent(DateTimeOffset timestamp)
        {
            DateTime eventDate = await GetDutyDateAsync(timestamp);
            // Example: duty date the 9th plus start 06:00 gives the 9th at 06:00, an
            // unspecified-kind time read as rule-zone local time.
            eventDate = eventDate.Add(await GetDayStartTimeAsync(eventDate));

            //The offset is calculated from the rule's time zone, so DST is reflected
            var currentRuleSet = GetCurrentRuleSet();
            // The offset is looked up at the duty day start itself, so the start carries the offset in
            // force at that time in the rule zone.
            var dutyDayStartOffset = currentRuleSet.TimeZoneInfo.GetUtcOffset(eventDate);

            return new DateTimeOffset(eventDate, dutyDayStartOffset);
        }

        #endregion Public Methods

        #region Private Member Variables

        private readonly IDriverContextService _driverContextService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDutyDayService _dutyDayService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly IHosRuleSetWithInspectionTemplateIds _defaultHosRuleSet;
        private readonly IMessageDispatcher _messageDispatcher;

        /// <summary>
        /// Reset only when a new instance is made; it drives the once-per-launch online fetch.
        /// </summary>
        private bool _hasRefreshedDriverRulesThisLaunch;
        /// <summary>
        /// Set only by OnCurrentVehicleChanged, from local storage; it can be null, letting driver
        /// rules take over.
        /// </summary>
        private IDatedCache<IHosRuleSetWithInspectionTemplateIds> _vehicleRuleSet;
        private IDatedCache<IHosRuleSetWithInspectionTemplateIds> _driverRuleSet;

        #endregion Private Member Variables

        #region Private Methods
        /// <summary>
        /// Runs as async void, so the vehicle-change event returns before the reload finishes. When
        /// the vehicle is unchanged, the expired cache stays in use, because GetCurrentRuleSet
        /// ignores expiry.
        /// </summary>
        private async void OnCurrentVehicleChanged(IMotorCarrierVehicle previousVehicle, IMotorCarrierVehicle newVehicle)
        {
            _vehicleRuleSet?.ForceExpire();

            if (newVehicle?.Id != _vehicleRuleSet?.Value?.VehicleId)
            {
                _vehicleRuleSet = await _commandQueryRunner.HandleLocalQuery<GetHosRuleByVehicleQuery, IDatedCache<IHosRuleSetWithInspectionTemplateIds>>(new GetHosRuleByVehicleQuery { Vehicle = newVehicle });
                OnEffectiveRuleChanged();
            }
        }

        private bool IsExpired(IDatedCache<IHosRuleSetWithInspectionTemplateIds> ruleSet)
        {
            // A missing cache counts as expired. Example: a timestamp 25 hours old exceeds the
            // one-day default and is stale.
            return ruleSet == null || DateTimeOffset.Now - ruleSet.Timestamp > MaxLocalCacheAge;
        }

        private async Task InvalidateDriverRuleCache(IDriver driver)
        {
            _driverRuleSet?.ForceExpire();

            // When the cache belongs to this driver, the stored copy is rewritten with the
            // earliest timestamp, so later local loads read it as expired and force an online
            // fetch.
            if (driver?.Id == _driverRuleSet?.Value?.OperatorId)
            {
                await _commandQueryRunner.HandleLocalCommand(new PurgeDatedHosRuleByDriverCommand { Driver = driver });
                await _commandQueryRunner.HandleLocalCommand(new SaveDatedHosRuleByDriverCommand { Driver = driver, RuleSet = _driverRuleSet?.Value, Timestamp = DateTimeOffset.MinValue });
            }

            // The forced refetch runs only for an active session whose user has HOS access.
            // Otherwise the cached rules stay in place but are marked expired.
            if (_securityContextAccessor.IsActiveSession() && Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
            {
                await RefreshDriverRulesIfNeededAsync(driver, true);
            }
        }

        private void OnEffectiveRuleChanged()
        {
            EffectiveRuleChanged?.Invoke();

            // The four pre-trip and post-trip template ids, asset and trailer, are read from the
            // rule set in force after the change.
            var inspectionTemplateIdsToCheck = new List<int?>
            {
                //Check if we have inspections, because otherwise a null message would be sent
                (GetRequiredInspections().PostTripAssetFormTemplateId),
                (GetRequiredInspections().PostTripTrailerFormTemplateId),
                (GetRequiredInspections().PreTripAssetFormTemplateId),
                (GetRequiredInspections().PreTripTrailerFormTemplateId),
            };

            // Null and zero ids mean no template, so no download is requested for them.
            var inspectionTemplateIdsWithValuesOnly = inspectionTemplateIdsToCheck.Where(id => id != null && id != 0);

            //Make sure we have the inspection form at the beginning of next inspection review
            foreach (var id in inspectionTemplateIdsWithValuesOnly)
            {
                var message = new DownloadInspectionTemplateRequestMessage()
                {
                    InspectionTemplateId = id.Value
                };

                // No duplicates are removed, so an id that fills several slots is requested once
                // per slot.
                _messageDispatcher.Dispatch(message);
            }

        }

        private IHosRuleSetWithInspectionTemplateIds GenerateDefaultRuleSet()
        {
            var tz = TimeZoneInfo.Local;
            var utcOffset = tz.GetUtcOffset(DateTimeOffset.Now);
            // The time zone fields come from the device zone, and a zero DayStartTime makes
            // fallback duty days begin at local midnight.
            return new HosRuleSetBase
            {
                Allow16HourShortHaulException = false,
                AllowAdverseDrivingConditionsException = false,
                AllowOversizeLoadException = false,
                AllowPersonalConveyance = false,
                AllowSleeperBerthProvision = true,
                AllowYardMove = false,
                OnDutyCountsForRest = true,
                MinCycleResetHours = 34,
                DayStartTime = TimeSpan.Zero,
                MaxDrivingHoursPerShift = 11,
                MaxDutyHoursPerShift = 14,
                ExemptLogTypeId = null,
                IsOperatorLogMandatory = true,
                IsInspectionRequired = false,
                MandatoryBreakMinutes = 30,
                MinCombinedOffDutyTimeForProvision = 10,
                MinConsecutiveSleeperBerthTimeForProvision = 8,
                MinShiftResetHours = 10,
                Name = "Default Local HOS Rule",
                MaxDutyHoursBeforeRest = 7,
                TimeZoneLabel = tz.Id,
                TimeZoneName = tz.DisplayName,
                WeekDurationDays = 8,
                MaxOnDutyHoursPerCycle = 70
            };
        }

        #endregion Private Methods
    }
}
