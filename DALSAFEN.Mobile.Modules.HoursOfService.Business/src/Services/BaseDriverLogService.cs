/*
 * Keeps a driver's hours-of-service log on the device: it reads entries and duty status events
 * through the command/query runner, and it writes new log entries. GetDriverLogEntries swaps duty
 * status and exemption rows for domain types. It also back-fills vehicle, odometer, GPS and
 * location description from vehicle history and gateway data. GetDriverLogCyclesAsync passes those
 * entries to the calculation service, which splits them into cycles, shifts and sections, and most
 * of the status, reset and week queries read that structure. All writes go through RecordEvent,
 * which resolves asset, co-driver, location and sequence number, saves one entry and then raises
 * EntryAdded. The installation id, the pending exemption service and the event manager are static,
 * so every instance shares them until ClearStatics resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using System.Diagnostics;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// Subclasses supply Driver, which sets the operator id for the log queries. Apart from the
    /// CurrentDateTime override and SkipNextLogout, an instance keeps no log data between calls and
    /// rereads storage each time.
    /// </summary>
    abstract class BaseDriverLogService : IBaseDriverLogService
    {
        /// <summary>
        /// A minimal ISaveEntityCommand&lt;T&gt; that carries a single payload in Data.
        /// </summary>
        private class SaveCommand<T> : ISaveEntityCommand<T>
        {
            public SaveCommand(T data)
            {
                Data = data;
            }

            public T Data { get; set; }
        }

        /// <summary>
        /// This is the upper cap on DistanceSinceLastCoordinate in GetDriverLogEntries. An odometer
        /// difference of 10.4 is stored as 6, and a difference of 3.7 is truncated to 3 by the int
        /// cast.
        /// </summary>
        internal int MAX_DISTANCE_SINCE_LAST_COORDINATE = 6;
        /// <summary>
        /// Certification event codes count up from 1 to this value and then wrap. After a
        /// certification with code 9, the next one is recorded as 1.
        /// </summary>
        internal int MAX_CERTIFICATION_COUNT = 9;
        /// <summary>
        /// RecordExemptionChange uses this as the per-round timeout in milliseconds before it
        /// requeries duty status events.
        /// </summary>
        internal int EXEMPTION_DUTY_STATUS_CHANGE_DELAY = 1000; // Seem to require at least 500ms delay to get the updated row from stored procedure.
        /// <summary>
        /// In GetGeoLocation, a vehicle fix within this many minutes of the event, before or after
        /// it, is returned at once without asking the device.
        /// </summary>
        internal int IDEAL_LOCATION_AGE_IN_MINUTES = 5;
        /// <summary>
        /// A cached vehicle or device fix must be strictly under this many minutes from the event
        /// to be used. A freshly requested device fix is dropped only when it is more than this
        /// many minutes away.
        /// </summary>
        internal int MAX_LOCATION_AGE_IN_MINUTES = 15;

        /// <summary>
        /// This field is static, so one pending exemption service is shared across all instances.
        /// GetDriverLogCyclesAsync reads it to pass the pending exemption into cycle parsing, and
        /// ClearStatics resets it to null.
        /// </summary>
        private static IPendingLoggingExemptionService _pendingLoggingExemptionService;

        /// <summary>
        /// Null means the live UTC clock is used.
        /// </summary>
        private DateTimeOffset? _currentDateTime;

        /// <summary>
        /// Gets the current date time. Defaults to the current system time unless it
        /// has been set manually to allow for time dependent testing.
        /// </summary>
        /// <value>The current date time.</value>
        public DateTimeOffset CurrentDateTime
        {
            // Only the weekly on-duty calculation and GetOnDutyTime read this value. RecordEvent
            // and GetGeoLocation take DateTimeOffset.Now directly, so setting this does not change
            // the timestamps of recorded entries.
            get => _currentDateTime ?? DateTimeOffset.UtcNow;
            set => _currentDateTime = value;
        }

        /// <summary>
        /// The handlers are stored in the static weak event manager. Subscribing through any
        /// instance therefore receives entries recorded by every instance, and a subscription does
        /// not keep its subscriber alive.
        /// </summary>
        public event EventHandler<IDriverLogEntry> EntryAdded
        {
            // ClearStatics replaces the manager, so handlers added before that call are neither
            // removed nor raised afterwards.
            add => _entryAddedEventManager?.AddEventHandler(value, nameof(EntryAdded));
            remove => _entryAddedEventManager?.RemoveEventHandler(value, nameof(EntryAdded));
        }

        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IHosRulesService _hosRulesService;
        private readonly ICommandQueryRunner _runner;
        private readonly IVehicleHistoryService _vehicleHistoryService;
        private readonly IHosCalculationService _hosCalculationService;
        private readonly IDutyExceptionDefinitionService _exceptionDefinitionService;
        private readonly IDutyExceptionHistoryService _dutyExceptionHistoryService;
        private readonly IMapper _mapper;
        private readonly ISequenceNumberService _sequenceNumberService;
        private readonly IDriverContextService _driverContextService;
        private readonly ILocationDescriptionService _locationDescriptionService;
        private readonly IAppInfoService _appInfoService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IXamarinEssentialsGeolocationService _geolocationService;
        private readonly ILocationPermissionsManager _permissionManager;

        /// <summary>
        /// This wraps the static field, so assigning it through one instance changes it for all of
        /// them.
        /// </summary>
        public IPendingLoggingExemptionService PendingLoggingExemptionService { get => _pendingLoggingExemptionService; set => _pendingLoggingExemptionService = value; }

        /// <summary>
        /// The driver associated with the current log session
        /// </summary>
        protected abstract IDriver Driver { get; }

        protected ILocationDescriptionService LocationDescriptionService => _locationDescriptionService;

        protected ISequenceNumberService SequenceNumberService => _sequenceNumberService;

        protected IVehicleHistoryService VehicleHistoryService => _vehicleHistoryService;

        protected IMapper Mapper => _mapper;

        /// <summary>
        /// RecordEvent fetches this from app info on its first call and reuses it until
        /// ClearStatics sets it back to null.
        /// </summary>
        protected static string ELDInstallationId { get; private set; }

        /// <summary>
        /// The constructor only stores its dependencies and does no lookups.
        /// </summary>
        public BaseDriverLogService(IVehicleGatewayDataService vehicleGatewayDataService,
                                    IHosRulesService hosRulesService,
                                    IVehicleHistoryService vehicleHistoryService,
                                    IHosCalculationService hosCalculationService,
                                    IDutyExceptionDefinitionService exceptionDefinitionService,
                                    IDutyExceptionHistoryService dutyExceptionHistoryService,
                                    IDriverContextService driverContextService,
                                    IMapper mapper,
                                    ICommandQueryRunner runner,
                                    ISequenceNumberService sequenceNumberService,
                                    ILocationDescriptionService locationDescriptionService,
                                    IAppInfoService appInfoService,
                                    IVehicleContextService vehicleContextService,
                                    IXamarinEssentialsGeolocationService geolocationService,
                                    ILocationPermissionsManager permissionManager)
        {
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _hosRulesService = hosRulesService;
            _hosCalculationService = hosCalculationService;
            _exceptionDefinitionService = exceptionDefinitionService;
            _driverContextService = driverContextService;
            _dutyExceptionHistoryService = dutyExceptionHistoryService;
            _mapper = mapper;
            _runner = runner;
            _vehicleHistoryService = vehicleHistoryService;
            _sequenceNumberService = sequenceNumberService;
            _locationDescriptionService = locationDescriptionService;
            _appInfoService = appInfoService;
            _vehicleContextService = vehicleContextService;
            _geolocationService = geolocationService;
            _permissionManager = permissionManager;
        }

        /// <summary>
        /// The operator id falls back to 0 when Driver is null or does not implement IUser. The
        /// query handler decides how the start and stop bounds are applied.
        /// </summary>
        public Task<IEnumerable<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsAsync(DateTimeOffset start, DateTimeOffset stop)
        {
            return _runner.HandleLocalQuery<TimeRangeWithOperatorQuery, IEnumerable<IOperatorDutyStatusEvent>>(new TimeRangeWithOperatorQuery()
            {
                Start = start,
                Stop = stop,
                OperatorId = (Driver as IUser)?.Id ?? 0,
            });
        }

        /// <summary>
        /// Returns the events of the latest shift that come after its most recent rest boundary. It
        /// returns null when there is no cycle, shift or section list.
        /// </summary>
        public async Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceLastRestAsync()
        {
            var cycle = await GetCurrentDriverLogCycleAsync();

            // The fallbacks are tried by type, not by time. If the last shift has any RestPeriod
            // section, that section is used even when a CycleReset or ShiftReset section starts
            // later. When none of the three types exists, the start defaults to MinValue and every
            // section is kept.
            var lastRestReset = cycle?.Shifts?.LastOrDefault()?.Sections?.LastOrDefault(section => section.SectionType == HosDriverLogSectionType.RestPeriod) ??
                                cycle?.Shifts?.LastOrDefault()?.Sections?.LastOrDefault(section => section.SectionType == HosDriverLogSectionType.CycleReset) ??
                                cycle?.Shifts?.LastOrDefault()?.Sections?.LastOrDefault(section => section.SectionType == HosDriverLogSectionType.ShiftReset);

            // The strict > leaves out the boundary section itself. Each section enumerates its own
            // events, and SelectMany flattens them in section order. A section with a null Start
            // compares false and is dropped.
            return cycle?.Shifts?.LastOrDefault()?.Sections?.Where(section => section.Start > (lastRestReset?.Start ?? DateTimeOffset.MinValue)).SelectMany(section => section).ToList();
        }

        /// <summary>
        /// Returns every event of the last shift in the current cycle, or null when there is none.
        /// </summary>
        public async Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceShiftResetAsync()
        {
            var cycle = await GetCurrentDriverLogCycleAsync();

            return cycle?.Shifts?.LastOrDefault()?.AllEntries?.ToList();
        }

        /// <summary>
        /// Returns every duty status event of the current cycle, or null when no cycle was parsed.
        /// </summary>
        public async Task<List<IOperatorDutyStatusEvent>> GetDriverDutyStatusEventsSinceCycleResetAsync()
        {
            var cycle = await GetCurrentDriverLogCycleAsync();

            return cycle?.AllEntries?.ToList();
        }

        /// <summary>
        /// Unlike the method above, this one reloads all entry types through GetDriverLogEntries,
        /// not only duty statuses. It starts at the first shift of the current cycle. With no
        /// cycle, the start is MinValue and the whole log is loaded and enriched.
        /// </summary>
        public async Task<IEnumerable<IDriverLogEntry>> GetDriverLogEntriesSinceCycleResetAsync()
        {
            var cycle = await GetCurrentDriverLogCycleAsync();
            var cycleStart = cycle?.Shifts?.FirstOrDefault()?.Start ?? DateTimeOffset.MinValue;

            return await GetDriverLogEntries(cycleStart, DateTimeOffset.MaxValue);
        }

        /// <summary>
        /// The last cycle in the sequence from GetDriverLogCyclesAsync is treated as the current
        /// one. Each call rebuilds all cycles from storage.
        /// </summary>
        public async Task<IDriverLogCycle> GetCurrentDriverLogCycleAsync()
        {
            var cycles = await GetDriverLogCyclesAsync();

            return cycles?.LastOrDefault();
        }

        /// <summary>
        /// Loads the raw entries and then enriches them in memory. Duty status and exemption rows
        /// become domain types. Entries that are missing any auto-filled value get asset, trailer,
        /// odometer, GPS, distance and location description. Certification entries then lose all
        /// vehicle data.
        /// </summary>
        public async Task<IEnumerable<ILocalDriverLogEntry>> GetDriverLogEntries(DateTimeOffset start, DateTimeOffset stop, bool includeInactiveEntries = false, bool includeCertificationEvents = false, int? overrideOperatorId = null)
        {
            // The result is materialized into a list so that the local Replace function can swap
            // items in place by index.
            var entries = (await GetLocalDriverLogEntries(start, stop, includeInactiveEntries, includeCertificationEvents, overrideOperatorId))?.ToList();

            // Replace duty status entries with DomainDriverDutyStatusEvent, and exemption entries with DomainHosDutyExemptionModeStatusEvent
            var vehicleHistory = await _vehicleHistoryService.GetDriverLogVehicles();
            // The ToList copy lets Replace assign into the entries list while this filter is being
            // iterated.
            entries.Where(entry => entry.EventType == HosEventType.OperatorDutyStatusChange).ToList().ForEach(entry =>
            {
                Replace(entry, _mapper.Map<DomainDriverDutyStatusEvent>(entry));
            });

            entries.Where(entry => entry.EventType == HosEventType.DutyExemptionChange).ToList().ForEach(entry =>
            {
                Replace(entry, _mapper.Map<DomainHosDutyExemptionModeStatusEvent>(entry));
            });

            // The mapped replacement takes the position of the original entry, so the query's
            // order is kept. If the original cannot be found, nothing changes.
            void Replace(ILocalDriverLogEntry existing, ILocalDriverLogEntry replacement)
            {
                var index = entries.IndexOf(existing);
                if (index >= 0)
                {
                    entries[index] = replacement;
                }
            }

            // Fill out vehicle and asset details, the odometer for entries that are the original
            // entry (not edits), as well as the gps if we don't have it.
            foreach (var entry in entries)
            {
                // Only entries that HasAnyDefaultCalculatedValues flags get gateway lookups. An
                // entry lacking only a location description is still flagged, so it passes through
                // the whole block.
                if (HasAnyDefaultCalculatedValues(entry))
                {
                    // Picks the first vehicle history record whose period covers the event time. A
                    // record with no EndDateTime is treated as still open.
                    var replacement = vehicleHistory?.Where(history => history.StartDateTime <= entry.EventOccurredOn && (!history.EndDateTime.HasValue || history.EndDateTime >= entry.EventOccurredOn))?.FirstOrDefault();

                    if (replacement != null)
                    {
                        // Each field is filled only when it is empty, so values stored on the
                        // entry are never overwritten. A zero id counts as empty.
                        if (entry.AssetId.GetValueOrDefault() == 0)
                        {
                            entry.AssetId = replacement.VehicleId;
                        }

                        if (string.IsNullOrEmpty(entry.AssetName))
                        {
                            entry.AssetName = replacement.VehicleName;
                        }

                        if (entry.TrailerId.GetValueOrDefault() == 0)
                        {
                            entry.TrailerId = replacement.TrailerId;
                        }

                        if (string.IsNullOrEmpty(entry.TrailerName))
                        {
                            entry.TrailerName = replacement.TrailerName;
                        }
                    }
                    else
                    {
                        // Because this sets the value to 0, the -1 check below cannot pass for an
                        // entry without history, and the else branch applies.
                        entry.DistanceSinceLastCoordinate = 0; // we don't have trusted vehicle state
                    }

                    // Everything below needs a nonzero asset id, taken from the entry or from the
                    // history record above.
                    if (entry.AssetId != null && entry.AssetId != 0)
                    {
                        // Odometer and engine hours are filled only for original entries. An edit,
                        // which has OriginalEntryUniqueId set, keeps whatever it carries.
                        if (!entry.OriginalEntryUniqueId.HasValue)
                        {
                            // If there is no reading for the event time, this falls back to the
                            // earliest of all readings for the asset, ordered by Timestamp.
                            var engineReading = _vehicleGatewayDataService.GetLastKnownEngineReading(entry.AssetId.Value, entry.EventOccurredOn) ?? _vehicleGatewayDataService.GetAllEngineReadings(entry.AssetId.Value)?.OrderBy(reading => reading.Timestamp)?.FirstOrDefault();

                            if (engineReading != null)
                            {
                                // The default for decimal is 0, so a stored odometer of exactly 0
                                // is treated as missing and replaced.
                                if (entry.EngineOdometer.GetValueOrDefault() == default)
                                {
                                    entry.EngineOdometer = engineReading.EngineOdometer;
                                }

                                if (entry.DerivedOdometer.GetValueOrDefault() == default)
                                {
                                    entry.DerivedOdometer = engineReading.DerivedOdometer;
                                }

                                if (entry.TotalEngineHours.GetValueOrDefault() == default)
                                {
                                    entry.TotalEngineHours = engineReading.TotalEngineHours;
                                }
                            }
                        }

                        // The location is looked up for edits too. Latitude and longitude are
                        // filled only where they are null or 0.
                        var coords = _vehicleGatewayDataService.GetLastKnownLocation(entry.AssetId.Value, entry.EventOccurredOn);
                        if (coords != null)
                        {
                            if (entry.Latitude.GetValueOrDefault() == default)
                            {
                                entry.Latitude = coords.Latitude;
                            }

                            if (entry.Longitude.GetValueOrDefault() == default)
                            {
                                entry.Longitude = coords.Longitude;
                            }
                        }

                        // The distance is computed only when the entry still has the -1 value that
                        // RecordEvent stores, a coordinate was found, and the entry has a nonzero
                        // odometer. The reading taken at the coordinate's timestamp gives the
                        // odometer at the last known position.
                        if (entry.DistanceSinceLastCoordinate == -1 && coords != null &&
                            (entry.EngineOdometer.GetValueOrDefault() != 0 || entry.DerivedOdometer.GetValueOrDefault() != 0))
                        {
                            var engineReading = _vehicleGatewayDataService.GetLastKnownEngineReading(entry.AssetId.Value, coords.Timestamp);

                            entry.DistanceSinceLastCoordinate = 0; // in case some of the told readings are missing - i.e. make sure to default in minimal case
                            if (engineReading != null)
                            {
                                // Use real odometer first.  If unavailable, use derived.
                                var now = entry.EngineOdometer.GetValueOrDefault() != 0 ? entry.EngineOdometer : entry.DerivedOdometer;
                                // For example, the entry's engine odometer is 1000.0 and the
                                // reading at the coordinate time has engine 0 and derived 995.5.
                                // Then now is 1000.0, then is 995.5, and the difference is 4.5,
                                // which is stored as 4.
                                var then = (engineReading.EngineOdometer.GetValueOrDefault() != 0 ? engineReading.EngineOdometer : engineReading.DerivedOdometer);

                                if (then != null && now != null)
                                {
                                    // Math.Min caps only the upper end, and the int cast truncates
                                    // toward zero. A difference of 8.2 becomes 6, and -2.5 becomes
                                    // -2.
                                    entry.DistanceSinceLastCoordinate = (int)Math.Min(MAX_DISTANCE_SINCE_LAST_COORDINATE, (now.Value - then.Value));
                                }
                            }
                        }
                        else
                        {
                            entry.DistanceSinceLastCoordinate = 0; // No bracketing odometer readings to compare
                        }

                        // we're setting location description here because geocodes can come in later if the gateway
                        //            connection is interrupted, so the lookup is retried until the geocoding happens.
                        if (!entry.IsSynced && string.IsNullOrEmpty(entry.LocationDescription)) // For performance - we don't need to bother if we aren't actually retrieving and the description was set.
                        {
                            await _locationDescriptionService.SetLocationDescriptionAsNeeded(entry);
                        }
                    }
                }

                // This runs for every entry, flagged or not, so certification entries never carry
                // vehicle or odometer data.
                RemoveAssetInfoForCertificationEntries(entry);
            }

            // The back-filled values are set only on the returned objects, and nothing here saves
            // them. They are derived again on every call.
            return entries;
        }

        /// <summary>
        /// Builds the entry list for one rule day. Duty status entries get CanEdit flags, and duty
        /// status and exemption state from before the day is carried to its start.
        /// </summary>
        public async Task<IEnumerable<IDriverLogEntry>> GetDriverLogEntriesForDate(DateTimeOffset date)
        {
            // Returns an empty list rather than querying without an operator.
            if (Driver == null)
            {
                return Enumerable.Empty<IDriverLogEntry>();
            }

            var ruleSet = _hosRulesService.GetCurrentRuleSet();
            var dayStart = await _hosRulesService.GetDayStartTimeAsync(date.Date);

            // Load entries from up to 14 days prior so that mid-status tests can be run accurately and so we can accurately determine what the last non-certification entry was
            // before the rule day start for the selected date.
            var twoWeeksPrior = date.Date.Add(dayStart).AddDays(-14);

            // Need to take the date offset into account so the day start aligns with what the driver should be able
            // to view.
            var start = new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, ruleSet.TimeZoneOffset).Add(dayStart);
            // The window starts at midnight of the date's calendar day in the rule set offset,
            // plus the day start. With a 06:00 day start and a -05:00 offset, it runs from 06:00
            // -05:00 that day to 06:00 -05:00 the next day.
            var end = start.AddDays(1);

            // The whole fourteen-day span is loaded and enriched, not only the selected day.
            var rawEntries = (await GetDriverLogEntries(twoWeeksPrior, end)).ToList();
            // Only entries in the half-open range [start, end) are kept, sorted by time.
            var orderedEntries = rawEntries.Where(x => x.EventOccurredOn >= start && x.EventOccurredOn < end).OrderBy(x => x.EventOccurredOn).ToList();

            // These are the same objects that are in orderedEntries, so CanEdit changes made here
            // appear in the returned list.
            var dutyEntries = orderedEntries.Where(x => x.EventType == HosEventType.OperatorDutyStatusChange).ToList();
            if (dutyEntries.Any())
            {
                // Make editable any entry that does not follow an automatically recorded entry.
                for (int i = 1; i < dutyEntries.Count; i++)
                {
                    // CanEdit is only ever set to true here. An entry that follows an
                    // automatically recorded one keeps the value it already had. In the sequence
                    // automatic Driving, manual OnDuty, manual OffDuty, the OnDuty entry is left
                    // as it was and OffDuty becomes editable.
                    if (dutyEntries[i - 1].RecordOrigin != HosRecordOrigin.AutomaticallyRecorded)
                    {
                        dutyEntries[i].CanEdit = true;
                    }
                }

                var first = dutyEntries[0];
                // The last duty status before the day, taken from the fourteen-day load, decides
                // the first entry. If there is none, or it was not automatic, the first entry is
                // editable.
                var lastDutyStatus = rawEntries.Where(x => x.EventType == HosEventType.OperatorDutyStatusChange).OrderBy(x => x.EventOccurredOn).LastOrDefault(x => x.EventOccurredOn < start);
                first.CanEdit = lastDutyStatus == null || lastDutyStatus.RecordOrigin != HosRecordOrigin.AutomaticallyRecorded;
            }

            var entriesList = orderedEntries.ToList<IDriverLogEntry>();

            // Because orderedEntries starts at start, this asks whether a duty status exists in
            // the first minute of the day.
            if (!entriesList.Any(entry => entry.EventType == HosEventType.OperatorDutyStatusChange && (entry.EventOccurredOn - start).TotalMinutes < 1))
            {
                // if no driver status change in first minute of day, bring in status from prior day.
                IDriverLogEntry precedingStatusChange = rawEntries.Where(x => x.EventOccurredOn < start && x.EventType == HosEventType.OperatorDutyStatusChange).OrderByDescending(x => x.EventOccurredOn).FirstOrDefault();
                if (precedingStatusChange != null)
                {
                    // The mapper creates a new object, so moving its time to the day start leaves
                    // the stored entry and rawEntries unchanged.
                    precedingStatusChange = _mapper.Map<DriverLogEntryWithOriginal>(precedingStatusChange);
                    precedingStatusChange.EventOccurredOn = start;
                    entriesList.Insert(0, precedingStatusChange);
                }
            }

            // Picks the latest exemption event before the day whose code is not Cleared.
            IDriverLogEntry precedingExemptionChange = rawEntries.Where(x => x.EventOccurredOn < start && x.EventType == HosEventType.DutyExemptionChange && x.EventCode != (int)HosDutyExemption.Cleared).OrderByDescending(x => x.EventOccurredOn).FirstOrDefault();
            if (precedingExemptionChange != null && precedingExemptionChange.EventCode != 0)
            {
                // Only check for no claimed exception if the last one found was not a clear - because we do not want to add an exception if there is no valid one.
                precedingExemptionChange = _mapper.Map<DriverLogEntryWithOriginal>(precedingExemptionChange);
                precedingExemptionChange.EventOccurredOn = start;
                // This is also inserted at index 0, after the duty status carry-over. When both
                // exist, the list starts with the exemption and then the carried duty status, with
                // both timed at the day start.
                entriesList.Insert(0, precedingExemptionChange);
            }

            return entriesList;
        }

        /// <summary>
        /// The window is the 24 hours from the duty day start that the rules service gives for the
        /// date.
        /// </summary>
        public async Task<IEnumerable<IDriverLogEntry>> GetCertificationEntriesForDate(DateTimeOffset date)
        {
            var start = await _hosRulesService.GetDutyDayStartForEvent(date);

            var query = new GetCertificationEntriesQuery()
            {
                Start = start,
                Stop = start.AddDays(1),
                OperatorId = (Driver as IUser)?.Id ?? 0
            };

            var queriedEntries = await _runner.HandleLocalQuery<GetCertificationEntriesQuery, IEnumerable<IDriverLogEntry>>(query);

            // A null query result becomes an empty list, so callers can call Any without a null
            // check.
            return queriedEntries ?? Enumerable.Empty<IDriverLogEntry>();
        }

        /// <summary>
        /// Returns the moment the last qualifying reset was complete, which is its start plus
        /// MinShiftResetHours. It returns default(DateTimeOffset) when no reset qualifies.
        /// </summary>
        public async Task<DateTimeOffset> GetLastShiftResetTimeAsync()
        {
            var shiftResetTime = default(DateTimeOffset);
            var rules = _hosRulesService.GetCurrentRuleSet();

            // All cycles are rebuilt, and their sections are flattened across shifts. The last
            // matching section in that flattened order wins.
            var cycles = await GetDriverLogCyclesAsync();
            // Only a reset section that has lasted MinShiftResetHours counts. A log that opens in a
            // rest status reads as a cycle reset from its first entry however short that rest is,
            // and a rest just begun would otherwise reset the shift MinShiftResetHours from now.
            var lastShiftReset = cycles?.SelectMany(cycle => cycle.Shifts?.SelectMany(shift => shift.Sections))
                                       ?.LastOrDefault(section => (section.SectionType == HosDriverLogSectionType.CycleReset ||
                                                                  section.SectionType == HosDriverLogSectionType.ShiftReset) &&
                                                                  section.Duration >= TimeSpan.FromHours(rules.MinShiftResetHours));

            if (lastShiftReset != null && lastShiftReset.Start.HasValue)
            {
                // For example, a reset section starting at 20:00 with a 10 hour minimum gives
                // 06:00 the next day.
                shiftResetTime = lastShiftReset.Start.Value.AddHours((double)rules.MinShiftResetHours);
            }

            // The default value equals DateTimeOffset.MinValue, so it compares as not later than
            // any real time, including the MinValue fallback in ClearCoDriverIfShiftHasChanged.
            return shiftResetTime;
        }

        /// <summary>
        /// This is used both when entries are read and before a new entry is saved, so
        /// certification entries carry no vehicle, trailer, odometer or engine hours.
        /// </summary>
        private void RemoveAssetInfoForCertificationEntries(IDriverLogEntry entry)
        {
            if (entry != null && entry.EventType == HosEventType.RecordCertification)
            {
                entry.AssetId = null;
                entry.AssetName = null;
                entry.EngineOdometer = null;
                entry.DerivedOdometer = null;
                entry.TotalEngineHours = null;
                entry.TrailerId = null;
                entry.TrailerName = null;
            }
        }

        /// <summary>
        /// Returns true when any auto-filled field is still at its default or the location
        /// description is empty. The odometer and engine hours fields count as present for edits. A
        /// null AssetId passes the != 0 test, so only a zero id, or an empty AssetName, flags a
        /// missing asset.
        /// </summary>
        private bool HasAnyDefaultCalculatedValues(IDriverLogEntry entry)
        {
            return !(entry.AssetId != 0 &&
                     !string.IsNullOrEmpty(entry.AssetName) &&
                     (entry.EngineOdometer.GetValueOrDefault() != default || entry.OriginalEntryUniqueId.HasValue) &&
                     (entry.DerivedOdometer.GetValueOrDefault() != default || entry.OriginalEntryUniqueId.HasValue) &&
                     (entry.TotalEngineHours.GetValueOrDefault() != default || entry.OriginalEntryUniqueId.HasValue) &&
                     entry.Latitude.GetValueOrDefault() != default &&
                     entry.Longitude.GetValueOrDefault() != default &&
                     entry.DistanceSinceLastCoordinate != -1) ||
                   string.IsNullOrEmpty(entry.LocationDescription);
        }

        /// <summary>
        /// Builds, saves and announces one log entry. It resolves the asset, engine reading,
        /// co-operator, location and installation id. It rejects exemption codes past YardMove,
        /// takes a sequence number, strips certification data, sets the location description, saves
        /// the entry and raises EntryAdded. It returns the saved entry, or null when the entry is
        /// rejected.
        /// </summary>
        internal async Task<ILocalDriverLogEntry> RecordEvent(HosEventType eventType,
                                                     int eventCode,
                                                     HosRecordStatus recordStatus,
                                                     HosRecordOrigin recordOrigin,
                                                     DateTimeOffset timestamp = default,
                                                     int? assetId = null,
                                                     string annotation = null,
                                                     string location = null,
                                                     HosLocationDescriptionSource? locationDescriptionSource = null,
                                                     Guid? originalEntryUniqueId = null,
                                                     int? overrideCoDriver = null,
                                                     DateTimeOffset? certifiedDriverLogStart = null,
                                                     int? driverId = null,
                                                     int? motorCarrierId = null,
                                                     int? certifiedDutyDayId = null)
        {
            string assetName = null;
            decimal? engineOdometer = null;
            decimal? derivedOdometer = null;
            decimal? totalEngineHours = null;
            int? coOperatorId = null;
            DomainDriverLogEntry logEntry = null;

            Log.Verbose("DriverLogService | Starting to record new driver log entry");

            // With neither an asset nor a timestamp, the entry is for now, so the live current
            // vehicle is used.
            if (assetId == null && timestamp == default)
            {
                assetId = _vehicleContextService?.CurrentVehicle?.Id;
            }
            else if (assetId == null)
            {
                // For a timestamp the caller supplies, the current history record is used only if
                // it started before that time. Otherwise the asset stays null.
                var history = await _vehicleHistoryService.GetCurrentAsync();
                if (history != null && history.StartDateTime < timestamp) // there can be a small amount of lag there, so live context isn't robust enough
                {
                    assetId = history.AssetId;
                }
            }

            if (timestamp == default)
            {
                // A missing timestamp becomes the device's local now, so every later step sees a
                // real time.
                timestamp = DateTimeOffset.Now;
            }

            if (assetId != null)
            {
                // The engine values come from the gateway reading for the asset at the entry time.
                // Each stays null when there is no reading.
                var reading = _vehicleGatewayDataService?.GetLastKnownEngineReading(assetId.Value, timestamp);
                engineOdometer = reading?.EngineOdometer;
                derivedOdometer = reading?.DerivedOdometer;
                totalEngineHours = reading?.TotalEngineHours;
                var currentVehicleId = _vehicleContextService?.CurrentVehicle?.Id;
                // The name is set only when the asset is the live vehicle. Otherwise it stays
                // null, and GetDriverLogEntries fills it from vehicle history when the entry is
                // read.
                if (assetId == currentVehicleId)
                {
                    var currentVehicleName = _vehicleContextService?.CurrentVehicle?.Name;
                    assetName = currentVehicleName;
                }
            }

            if (overrideCoDriver != null)
            {
                coOperatorId = overrideCoDriver;
            }
            else
            {
                // If this log belongs to the current driver, the co-operator is the current
                // co-driver. Otherwise the log belongs to the co-driver, and the co-operator is
                // the current driver.
                coOperatorId = Driver?.Id == _driverContextService.CurrentDriver?.Id ? _driverContextService.CurrentCoDriver?.Id : _driverContextService.CurrentDriver?.Id;
            }

            // The location is resolved before anything is saved. It may be null, in which case
            // latitude and longitude are stored as null.
            Location geoLocation = await GetGeoLocation(timestamp, assetId);

            // The installation id is fetched once and cached in the static field for all later
            // entries.
            ELDInstallationId = ELDInstallationId ?? (await _appInfoService.GetInstallationInfo())?.AnalyticId;

            // Exemption codes above the last exemption (YardMove) are rejected and null is returned.
            // This check runs after the location lookup and installation-id fetch, but before a
            // sequence number is taken or anything is saved.
            if (eventType == HosEventType.DutyExemptionChange && eventCode > (int)HosDutyExemption.YardMove)
            {
                var currentTime = timestamp == default ? DateTimeOffset.UtcNow : timestamp;
                Console.WriteLine($"DriverLogService | Tried to record invalid entry: {currentTime.ToLocalTime()} {eventType} with event code {eventCode} \r\n{new StackTrace()}");
                return null;
            }

            // DistanceSinceLastCoordinate starts at -1, which GetDriverLogEntries treats as not
            // yet computed. OperatorId uses driverId when given, then Driver, then 0.
            logEntry = new DomainDriverLogEntry
            {
                EntryId = Guid.NewGuid(),
                OperatorId = driverId ?? Driver?.Id ?? 0,
                EventOccurredOn = (timestamp == default ? DateTimeOffset.UtcNow : timestamp),
                EventType = eventType,
                EventCode = eventCode,
                RecordStatus = recordStatus,
                RecordOrigin = recordOrigin,
                AssetId = assetId,
                AssetName = assetName,
                Annotation = annotation,
                LocationDescription = location,
                LocationDescriptionSource = locationDescriptionSource,
                MotorCarrierId = motorCarrierId ?? _driverContextService.CurrentMotorCarrier?.Id,
                OriginalEntryUniqueId = originalEntryUniqueId,
                CoOperatorId = coOperatorId,
                SequenceId = await _sequenceNumberService.GetNextSequenceNumberAsync(),
                ELDInstallationId = ELDInstallationId,
                Latitude = (decimal?)geoLocation?.Latitude,
                Longitude = (decimal?)geoLocation?.Longitude,
                EngineOdometer = engineOdometer,
                DerivedOdometer = derivedOdometer,
                TotalEngineHours = totalEngineHours,
                TrailerName = null,
                DistanceSinceLastCoordinate = -1,
                ELDMalfunctionIndicator = false,
                ELDMalfunctionCode = null,
                DataDiagnosticEventIndicator = false,
                DataDiagnosticEventCode = null,
                EditRequestedBy = null,
                CertifiedDriverLogStart = certifiedDriverLogStart,
                CertifiedDriverLogId = certifiedDutyDayId,
            };

            // Certification entries lose their vehicle data before the description lookup and the
            // save.
            RemoveAssetInfoForCertificationEntries(logEntry);

            await _locationDescriptionService.SetLocationDescriptionAsNeeded(logEntry);

            // The entry is saved before the event is raised, so a handler that queries storage,
            // such as RecordExemptionChange, can already find it.
            await _runner.HandleLocalCommand(new SaveDriverLogEntriesCommand()
            {
                DriverLogEntries = new DomainDriverLogEntry[] { logEntry }
            });

            Log.Info("DriverLogService | Recorded Driver Log Entry: " + DescribeEvent(logEntry) + $" for operator {(Driver as IUser)?.Name} ({logEntry.OperatorId}) | Entry ID: " + logEntry.EntryId.ToString());
            OnEntryAdded(logEntry);

            return logEntry;
        }

        /// <summary>
        /// The event is raised on the static manager, so subscribers registered through any
        /// instance receive it.
        /// </summary>
        protected void OnEntryAdded(IDriverLogEntry entry)
        {
            _entryAddedEventManager?.RaiseEvent(this, entry, nameof(EntryAdded));
        }

        /// <summary>
        /// Builds a one-line log text: the local time and event type, a readable form of the code
        /// for known event types, then the raw code in brackets.
        /// </summary>
        public string DescribeEvent(IDriverLogEntry entry)
        {
            var message = $"{entry.EventOccurredOn.ToLocalTime()} {entry.EventType} ";

            if (entry.EventType == HosEventType.OperatorDutyStatusChange)
            {
                message += $"{(HosOperatorDutyStatus)entry.EventCode}";
            }
            else if (entry.EventType == HosEventType.DutyExemptionChange)
            {
                if (entry.EventCode == (int)HosDutyExemption.Cleared)
                {
                    message += "- Cleared last exception";
                }
                else
                {
                    message += $"- Claimed {(HosDutyException)entry.EventCode}";
                }
            }
            else if (entry.EventType == HosEventType.SessionStatusChange)
            {
                message += $"{(HosSessionStatus)entry.EventCode}";
            }
            else if (entry.EventType == HosEventType.EnginePowerState)
            {
                if (entry.EventCode == (int)HosEnginePowerStatus.PowerUpWithConventionalLocationPrecision ||
                    entry.EventCode == (int)HosEnginePowerStatus.PowerUpWithConventionalLocationPrecision)
                {
                    message += "Engine Ignition On";
                }
                else
                {
                    message += "Engine Ignition Off";
                }
            }
            else if (entry.EventType == HosEventType.RecordCertification)
            {
                // Certification text includes the certified day start in M/d/yyyy h:mm:ss tt K
                // format and the duty day id, with the code appended after it.
                message += $"for duty day starting {entry.CertifiedDriverLogStart?.ToString("M/d/yyyy h:mm:ss tt K")} [{entry.CertifiedDriverLogId}] with event code";
            }
            else
            {
                message += "with event code";
            }

            message += $" [{entry.EventCode}]";

            return message;
        }

        /// <summary>
        /// Any session change clears a set SkipNextLogout flag, but only a logout is then dropped.
        /// If the flag is set and a Login comes first, the flag is cleared and the login is
        /// recorded.
        /// </summary>
        public Task RecordSessionChange(HosSessionStatus eventCode,
                                       int? motorCarrierId = null,
                                       int? driverId = null)
        {
            if (SkipNextLogout)
            {
                SkipNextLogout = false;
                if (eventCode == HosSessionStatus.Logout)
                {
                    return Task.CompletedTask;
                }
            }

            return RecordEvent(HosEventType.SessionStatusChange,
                               (int)eventCode,
                               HosRecordStatus.Active,
                               HosRecordOrigin.EnteredByOperator,
                               motorCarrierId: motorCarrierId,
                               driverId: driverId);
        }

        /// <summary>
        /// A one-shot flag that RecordSessionChange consumes.
        /// </summary>
        public bool SkipNextLogout { get; set; }

        /// <summary>
        /// This passes no timestamp or asset, so the entry is timed now and uses the live vehicle.
        /// </summary>
        public Task RecordDutyStatusChange(HosOperatorDutyStatus dutyStatus, HosRecordOrigin recordOrigin)
        {
            return RecordEvent(HosEventType.OperatorDutyStatusChange,
                               (int)dutyStatus,
                               HosRecordStatus.Active,
                               recordOrigin);
        }

        /// <summary>
        /// Prefers a vehicle fix within five minutes of the event. Otherwise it compares cached
        /// vehicle and device fixes under fifteen minutes and takes the fresher one. Failing that,
        /// it requests a new device fix and keeps it only if it is within fifteen minutes. It may
        /// return null.
        /// </summary>
        private async Task<Location> GetGeoLocation(DateTimeOffset? timestamp, int? assetId)
        {
            Location deviceLocation = null;
            Location vehicleLocation = null;
            double? vehicleLocationAgeInMinutes = null;
            double? deviceLocationAgeInMinutes = null;
            // Ages below are absolute differences, so a fix taken after the event counts the same
            // as one taken before it.
            var eventTimestamp = timestamp ?? DateTimeOffset.Now;

            Log.Verbose("DriverLogService | Starting to get geo location for new entry");

            if (assetId != null && assetId != 0)
            {
                var vehicleCoords = _vehicleGatewayDataService.GetLastKnownLocation(assetId.Value, eventTimestamp);
                if (vehicleCoords != null && vehicleCoords.Latitude.HasValue && vehicleCoords.Longitude.HasValue)
                {
                    vehicleLocation = new Location((double)vehicleCoords.Latitude.Value, (double)vehicleCoords.Longitude.Value, vehicleCoords.Timestamp);
                    vehicleLocationAgeInMinutes = Math.Abs((vehicleCoords.Timestamp - eventTimestamp).TotalMinutes);
                    // For example, a fix 4 minutes off is returned at once, while a fix 7 minutes
                    // off is kept as a candidate.
                    if (vehicleLocationAgeInMinutes <= IDEAL_LOCATION_AGE_IN_MINUTES)
                    {
                        return vehicleLocation;
                    }
                }
            }

            // A missing permission or a failure here is only logged, and the method continues with
            // whatever was found.
            try
            {
                if (await _permissionManager.CheckLocationPermissionStatusAsync())
                {
                    deviceLocation = await _geolocationService.GetLastKnownLocationAsync();

                    if (deviceLocation != null)
                    {
                        deviceLocationAgeInMinutes = Math.Abs((deviceLocation.Timestamp - eventTimestamp).TotalMinutes);
                    }
                }
                else
                {
                    Log.Warning("Application does not have location permission to use device GPS for entry location");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while retrieving device GPS location");
            }

            // Comparisons with a null age are false, so a missing source never qualifies.
            if (vehicleLocationAgeInMinutes < MAX_LOCATION_AGE_IN_MINUTES ||
                deviceLocationAgeInMinutes < MAX_LOCATION_AGE_IN_MINUTES)
            {
                // The device wins ties and wins whenever it is fresher. With the vehicle at 7
                // minutes and the device at 9, the vehicle is used. With the vehicle at 20 and the
                // device at 10, the device is used.
                if (deviceLocationAgeInMinutes > vehicleLocationAgeInMinutes ||
                    deviceLocation == null)
                {
                    Log.Verbose($"Using asset GPS from {vehicleLocation.Timestamp} for event at {eventTimestamp}");
                    return vehicleLocation;
                }
                else if (deviceLocation != null)
                {
                    Log.Info($"Using device GPS from {deviceLocation.Timestamp} for event at {eventTimestamp}");
                    return deviceLocation;
                }
            }

            // A new device fix is requested at medium accuracy with a five second timeout.
            try
            {
                if (await _permissionManager.CheckLocationPermissionStatusAsync())
                {
                    Log.Debug("Manually refreshing location. GetLastKnownLocationAsync returned " + (deviceLocation == null ? null : "geolocation with timestamp " + deviceLocation.Timestamp.ToString()));
                    deviceLocation = await _geolocationService.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.Medium, Timeout = TimeSpan.FromSeconds(5) });
                    if (deviceLocation != null)
                    {
                        // A fix more than fifteen minutes from the event is discarded, and the
                        // entry gets no coordinates.
                        if (Math.Abs((deviceLocation.Timestamp - eventTimestamp).TotalMinutes) > MAX_LOCATION_AGE_IN_MINUTES)
                        {
                            Log.Warning($"Couldn't find a location around {eventTimestamp}, leaving event lat/long empty");
                            deviceLocation = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while retrieving device GPS location");
                // A failure in this request returns null. A failure in the first device lookup
                // does not.
                return null;
            }

            Log.Verbose("DriverLogService | Finished trying to get geo location for new entry");

            // When the permission is denied here, this is the cached device fix. It can be null or
            // one that was already judged too old.
            return deviceLocation;
        }

        /// <summary>
        /// The entry is saved as given. No sequence number, location or asset is resolved, and
        /// EntryAdded is not raised.
        /// </summary>
        public Task UpdateLogEntry(IDriverLogEntry updatedEntry)
        {
            return _runner.HandleLocalCommand(new SaveDriverLogEntriesCommand()
            {
                DriverLogEntries = new[] { updatedEntry }
            });
        }

        /// <summary>
        /// The entry id identifies what is marked inactive. The motor carrier id falls back to 0
        /// when no carrier is set.
        /// </summary>
        public Task MarkEntryAsInactive(IDriverLogEntry entry)
        {
            Log.Info("DriverLogService | Marking as inactive (deleting): " + DescribeEvent(entry));

            return _runner.HandleLocalCommand(new MarkDriverLogEntryAsInactiveCommand()
            {
                EntryId = entry.EntryId,
                CurrentMotorCarrierId = _driverContextService?.CurrentMotorCarrier?.Id ?? 0,
            });
        }

        /// <summary>
        /// Loads entries from the first recorded duty status onward, plus claimed shift exceptions
        /// over the same range. It parses them into cycles with the current rules, all defined
        /// exemption types and any pending exemption.
        /// </summary>
        public async Task<IEnumerable<IDriverLogCycle>> GetDriverLogCyclesAsync()
        {
            var dutyStatusEvents = await GetDriverDutyStatusEventsAsync(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            // All duty status events are fetched only to find the earliest one. Entries before it
            // are left out of the cycles.
            var earliestDutyStatusEvent = dutyStatusEvents?.OrderBy(x => x.EventOccurredOn)?.FirstOrDefault();
            var logEntries = await GetDriverLogEntries(earliestDutyStatusEvent?.EventOccurredOn ?? DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            var claimedExceptions = await _dutyExceptionHistoryService.GetClaimedShiftDutyExceptions(earliestDutyStatusEvent?.EventOccurredOn ?? DateTimeOffset.MinValue, DateTimeOffset.MaxValue);

            return _hosCalculationService.ParseDriverLogIntoCycles(logEntries, _hosRulesService.GetCurrentRuleSet(), _exceptionDefinitionService.GetAllDefinedDutyExemptionTypes(), claimedExceptions, PendingLoggingExemptionService?.PendingExemption);
        }

        public async Task<HosOperatorDutyStatus> GetPrecedingDutyStatusAsync(DateTimeOffset leadingUpToTimestamp)
        {
            var allEntriesBeforeDate = await GetDriverDutyStatusEventsAsync(DateTimeOffset.MinValue, leadingUpToTimestamp);
            
            // Takes the last event before the timestamp in the order the query returns. An event
            // exactly at the timestamp is not treated as preceding.
            var precedingStatusLog = allEntriesBeforeDate?.LastOrDefault(entry => entry.EventOccurredOn < leadingUpToTimestamp);
            
            // With no earlier event, the driver is treated as off duty.
            var precedingStatus = precedingStatusLog?.Status ?? HosOperatorDutyStatus.OffDuty;
            
            return precedingStatus;
        }

        /// <summary>
        /// overrideOperatorId reads another operator's log even when Driver is null. Without either
        /// of them, an empty list is returned.
        /// </summary>
        protected async Task<IEnumerable<ILocalDriverLogEntry>> GetLocalDriverLogEntries(DateTimeOffset start, DateTimeOffset stop, bool includeInactiveEntries = false, bool includeCertificationEvents = false, int? overrideOperatorId = null)
        {
            if (Driver == null && !overrideOperatorId.HasValue)
            {
                Log.Warning("Tried to retrieve driver logs without defined driver");
                return Enumerable.Empty<ILocalDriverLogEntry>();
            }

            var query = new GetDriverLogEntriesQuery()
            {
                OperatorId = overrideOperatorId ?? (Driver as IUser)?.Id ?? 0,
                Start = start,
                Stop = stop,
                IncludeInactiveEntries = includeInactiveEntries,
                IncludeCertificationEvents = includeCertificationEvents,
            };

            return await _runner.HandleLocalQuery<GetDriverLogEntriesQuery, IEnumerable<ILocalDriverLogEntry>>(query);
        }

        /// <summary>
        /// Runs only when a co-driver is set. It clears the co-driver when the last completed shift
        /// reset is later than the latest co-driver added entry from the past seven days.
        /// </summary>
        public async Task ClearCoDriverIfShiftHasChanged()
        {
            if (_driverContextService.CurrentCoDriver != null)
            {
                var lastShiftResetTime = await GetLastShiftResetTimeAsync();

                // Using 7 days as a valid arbitrary number that is reasonable certainty
                // of encompassing any 'co-driver added' event.
                var entries = await GetDriverLogEntries(DateTimeOffset.UtcNow.AddDays(-7), DateTimeOffset.UtcNow);

                var lastCoDriverAddedEntry = entries?
                                        .Where(entry => entry.EventType == HosEventType.CoDriverChange && entry.EventCode == (int)HosCoDriverChange.Added)
                                        .OrderByDescending(entry => entry.EventOccurredOn)?
                                        .FirstOrDefault();

                var lastCoDriverAddedTime = lastCoDriverAddedEntry?.EventOccurredOn ?? DateTimeOffset.MinValue;

                // With no add entry, the time is MinValue, so any completed reset clears the
                // co-driver. With no reset either, both values equal MinValue, and the co-driver
                // is kept.
                if (lastShiftResetTime > lastCoDriverAddedTime)
                {
                    Log.Debug("Detected shift change since codriver added, clearing current codriver");
                    await _driverContextService.SetCurrentCoDriverAsync(null, true);
                }
            }
        }

        /// <summary>
        /// Builds one capped on-duty record per day of the rule week ending today, and then one
        /// more record for today with the summed cycle time. It flags the days that contain a cycle
        /// reset or a violation.
        /// </summary>
        public async Task<IEnumerable<DailyShiftTimeRecord>> CalculateWeekOfOnDutyTimesAsync()
        {
            DateTimeOffset currentRulesTime = _hosRulesService.ConvertToRuleTimeZone(this.CurrentDateTime);
            var hosRules = _hosRulesService.GetCurrentRuleSet();
            // With a seven-day week, the first day is six days before today, so the loop covers
            // seven days including today.
            var selectedDate = currentRulesTime.Date.AddDays(-(hosRules.WeekDurationDays - 1));

            // The two bounds are compared as instants, so the rule time zone conversion does not
            // shift the window.
            var cycleRecords = await GetDriverDutyStatusEventsAsync(this.CurrentDateTime.AddDays(-hosRules.WeekDurationDays), currentRulesTime);
            // These cycles are parsed from duty status events only, with no claimed exceptions or
            // pending exemption.
            var allCycles = _hosCalculationService.ParseDriverLogIntoCycles(cycleRecords,
                                                                   hosRules,
                                                                   _exceptionDefinitionService?.GetAllDefinedDutyExemptionTypes(),
                                                                   null,
                                                                   null);

            var onDutyTimeRecords = new List<DailyShiftTimeRecord>();

            for (int i = 0; i <= hosRules.WeekDurationDays - 1; i++)
            {
                var onDutyForSelectedDate = GetOnDutyTime(cycleRecords, hosRules, selectedDate.AddDays(i));
                // Each day is capped at 24 hours of on-duty time.
                onDutyTimeRecords.Add(new DailyShiftTimeRecord(selectedDate.AddDays(i), TimeSpan.FromHours(Math.Min(24, onDutyForSelectedDate.TotalHours))));
            }

            // The cycle time of all parsed cycles in the window is summed.
            var seconds = allCycles?.Sum(cycle => cycle.GetCycleTime().TotalSeconds) ?? 0;
            var currentCycleOnDutyTime = TimeSpan.FromSeconds(seconds);

            // Add the current cycle as it won't be included in the cycle record.
            onDutyTimeRecords.Add(new DailyShiftTimeRecord(currentRulesTime.Date, currentCycleOnDutyTime, isIncludedInCycleTime: true));

            // FirstOrDefault marks only the first record for a date. For today, that is the daily
            // record, not the cycle record added last.
            if (allCycles != null && allCycles.Any())
            {
                foreach (var cycle in allCycles)
                {
                    var cycleResetRecord = onDutyTimeRecords.FirstOrDefault(dutyRecord => dutyRecord.Date == cycle.CycleResetTime?.Date);
                    if (cycleResetRecord != null)
                    {
                        cycleResetRecord.ContainsCycleReset = true;
                    }

                    var allViolations = _hosCalculationService.GetViolations(cycle, hosRules);
                    foreach (var onDutyRecord in onDutyTimeRecords)
                    {
                        // The violation is matched by the device-local date of its timestamp
                        // against each record's date.
                        if (allViolations.Any(violation => violation.Timestamp?.LocalDateTime.Date == onDutyRecord.Date))
                        {
                            onDutyRecord.ContainsViolation = true;
                        }
                    }
                }
            }

            return onDutyTimeRecords;
        }

        /// <summary>
        /// The status is calculated from the current cycle only. The calculation service receives a
        /// null cycle when none exists.
        /// </summary>
        public async Task<IOperatorCurrentStatus> CalculateDriverStatus()
        {
            var rules = _hosRulesService.GetCurrentRuleSet();

            var activeCycle = await GetCurrentDriverLogCycleAsync();
            var currentStatus = _hosCalculationService.CalculateOperatorStatus(activeCycle, rules);

            return currentStatus;
        }

        /// <summary>
        /// Adds up each on-duty record's time clipped to the day's bounds. A record ends at the
        /// first later record in sequence, or at CurrentDateTime when none follows. For example,
        /// on-duty from 22:00 the previous day to 03:00 adds 3 hours. The bounds use each day's own
        /// UTC offset, so a clock change day can be 23 or 25 hours long.
        /// </summary>
        public TimeSpan GetOnDutyTime(IEnumerable<IOperatorDutyStatusEvent> cycleRecords,
                                      IHosRuleSet hosRules,
                                      DateTime selectedDate)
        {
            TimeSpan onDutyCalculatedTime = TimeSpan.Zero;
            var offset = hosRules.TimeZoneInfo.GetUtcOffset(selectedDate);
            var selectedDateStartTime = new DateTimeOffset(selectedDate, offset);
            var selectedDateEndTime = new DateTimeOffset(selectedDate.AddDays(1), hosRules.TimeZoneInfo.GetUtcOffset(selectedDate.AddDays(1)));


            foreach (var record in cycleRecords)
            {
                // A record starting exactly at the day end passes this test but adds nothing.
                if (hosRules.OnDutyStatuses.Contains(record.Status) &&
                                    record.EventOccurredOn <= selectedDateEndTime)
                {
                    var recordStartTime = record.EventOccurredOn;
                    // This scans the whole sequence for each record and takes the first later one
                    // in sequence order.
                    var recordEndTime = cycleRecords.Where(cr => cr.EventOccurredOn > record.EventOccurredOn)
                                                    .FirstOrDefault()?.EventOccurredOn ?? CurrentDateTime;

                    if (recordEndTime > selectedDateStartTime)
                    {
                        if (recordStartTime < selectedDateStartTime)
                        {
                            recordStartTime = selectedDateStartTime;
                        }

                        if (recordEndTime > selectedDateEndTime)
                        {
                            recordEndTime = selectedDateEndTime;
                        }

                        onDutyCalculatedTime += recordEndTime - recordStartTime;
                    }
                }
            }

            return onDutyCalculatedTime;
        }

        /// <summary>
        /// When an exemption status is given, this waits until the latest duty status event matches
        /// it before recording the exemption. The exemption is recorded at the current time.
        /// </summary>
        public virtual async Task RecordExemptionChange(HosDutyExemption exemption, string annotation, HosOperatorDutyStatus? exemptionStatus)
        {
            if (exemptionStatus != null)
            {
                bool dutyStatusSet = false;
                var rules = _hosRulesService.GetCurrentRuleSet();
                var recentStatusEvents = await GetDriverDutyStatusEventsAsync(DateTimeOffset.Now.AddDays(-rules.WeekDurationDays), DateTimeOffset.MaxValue);
                // The last element of the query result is taken as the latest event.
                IStatusEvent statusEvent = recentStatusEvents?.LastOrDefault();
                do
                {
                    // The loop ends only on a duty status change whose code equals the requested
                    // status. Any other entry type or status starts another round.
                    dutyStatusSet = (statusEvent != null && statusEvent.EventType == Shared.HoursOfService.Common.Enums.HosEventType.OperatorDutyStatusChange && statusEvent.EventCode == (int)exemptionStatus.Value);

                    if (!dutyStatusSet)
                    {
                        // Wait up to a timeout for the next entry to arrive
                        var waitForUpdate = new TaskCompletionSource<IDriverLogEntry>();

                        // Setup a wait handler
                        void WaitHandler(object sender, IDriverLogEntry entry)
                        {
                            waitForUpdate.TrySetResult(entry);
                        }

                        // The handler is attached for each round and removed after it, so handlers
                        // do not build up across rounds.
                        EntryAdded += WaitHandler;

                        // Race against the wait and the timeout
                        var complete = (await Task.WhenAny(
                            waitForUpdate.Task,
                            Task.Delay(EXEMPTION_DUTY_STATUS_CHANGE_DELAY)
                        ));

                        // An EntryAdded event that arrives within the delay is used directly.
                        // Otherwise the events are queried again and the last one is taken.
                        if (complete == waitForUpdate.Task)
                        {
                            // got our event - save it off so we don't have to requery
                            statusEvent = waitForUpdate.Task.Result;
                        }
                        else
                        {
                            var statusEvents = await GetDriverDutyStatusEventsAsync(DateTimeOffset.Now.AddDays(-rules.WeekDurationDays), DateTimeOffset.MaxValue);
                            //  get last available
                            statusEvent = statusEvents?.LastOrDefault();
                        }

                        EntryAdded -= WaitHandler;
                    }

                } while (!dutyStatusSet);
            }

            await RecordEvent(HosEventType.DutyExemptionChange,
                              (int)exemption,
                              HosRecordStatus.Active,
                              HosRecordOrigin.EnteredByOperator,
                              annotation: annotation);
        }

        /// <summary>
        /// Records a Cleared exemption at the current time with the live vehicle.
        /// </summary>
        public virtual Task RecordLastExemptionCleared()
        {
            return RecordEvent(HosEventType.DutyExemptionChange,
                               (int)HosDutyExemption.Cleared,
                               HosRecordStatus.Active,
                               HosRecordOrigin.EnteredByOperator);
        }

        /// <summary>
        /// Records an automatic engine power entry for the vehicle at the given time, unless an
        /// identical one already exists.
        /// </summary>
        public async Task RecordIgnitionStateChange(IMotorCarrierVehicle vehicle, bool ignitionIsOn, DateTimeOffset timestamp)
        {
            var eventCode = ignitionIsOn ? HosEnginePowerStatus.PowerUpWithConventionalLocationPrecision : HosEnginePowerStatus.ShutDownWithConventionalLocationPrecision;

            // Avoid recording a duplicate entry when the same ignition change has already been
            // recorded for this driver at the same time.
            IEnumerable<IEnginePowerStatusEvent> eventsForVehicle = await _runner.HandleLocalQuery<GetEngineReadingsQuery, IEnumerable<IEnginePowerStatusEvent>>(new GetEngineReadingsQuery()
            {
                Vehicle = vehicle
            });

            // Only an exact match on ignition state, timestamp and operator counts as a duplicate.
            if (!eventsForVehicle.Any(existing => existing.IgnitionOn == ignitionIsOn && existing.EventOccurredOn == timestamp && existing.OperatorId == Driver.Id))
            {
                await RecordEvent(HosEventType.EnginePowerState,
                                  (int)eventCode,
                                  HosRecordStatus.Active,
                                  HosRecordOrigin.AutomaticallyRecorded,
                                  timestamp,
                                  assetId: vehicle.Id);
                Log.Debug($"Recorded ignition change {(ignitionIsOn ? "ON" : "OFF")} at {timestamp} for driver ID {(Driver?.Id ?? 0)}");
            }
        }

        /// <summary>
        /// The location is stored as user-entered. Because a timestamp is passed, the asset is
        /// resolved by the history rule for given times when assetId is null.
        /// </summary>
        public virtual async Task<IDriverLogEntry> RecordManualDutyStatusChange(HosOperatorDutyStatus dutyStatus, string location, string annotation,
                                               DateTimeOffset timestamp, int? assetId, Guid? originalEntryUniqueId)
        {
            return await RecordEvent(HosEventType.OperatorDutyStatusChange,
                                     (int)dutyStatus,
                                     HosRecordStatus.Active,
                                     HosRecordOrigin.EnteredByOperator,
                                     timestamp,
                                     assetId,
                                     annotation,
                                     location: location,
                                     locationDescriptionSource: HosLocationDescriptionSource.UserEntered,
                                     originalEntryUniqueId: originalEntryUniqueId);
        }

        /// <summary>
        /// The co-driver's id is stored as the co-operator through overrideCoDriver.
        /// </summary>
        protected virtual async Task RecordCoDriverAdded(IDriver coDriver)
        {
            await RecordEvent(HosEventType.CoDriverChange,
                              (int)HosCoDriverChange.Added,
                              HosRecordStatus.Active,
                              HosRecordOrigin.EnteredByOperator,
                              overrideCoDriver: coDriver?.Id);
        }

        /// <summary>
        /// driverId sets the entry's operator, and the co-operator is resolved as usual.
        /// </summary>
        protected virtual async Task RecordCoDriverRemoved(IDriver driver = null)
        {
            await RecordEvent(HosEventType.CoDriverChange,
                              (int)HosCoDriverChange.Removed,
                              HosRecordStatus.Active,
                              HosRecordOrigin.EnteredByOperator,
                              driverId: driver?.Id);
        }

        /// <summary>
        /// Reduced or conventional location precision selects the event code of an automatic
        /// intermediate log.
        /// </summary>
        protected virtual async Task RecordIntermediateDriverLogEntry(bool isLocationAccuracyReduced, DateTimeOffset timestamp)
        {
            var eventCode = isLocationAccuracyReduced ?
               HosIntermediateLogLocationPrecision.Reduced :
               HosIntermediateLogLocationPrecision.Conventional;

            await RecordEvent(HosEventType.IntermediateLog,
                              (int)eventCode,
                              HosRecordStatus.Active,
                              HosRecordOrigin.AutomaticallyRecorded,
                              timestamp: timestamp);
        }

        /// <summary>
        /// The next certification number is the latest certification's code plus one for that duty
        /// day. With no earlier certification it is 1, and after 9 it wraps to 1.
        /// </summary>
        public virtual async Task RecordCertification(DateTimeOffset certifiedDriverLogStart, int? dutyDayId)
        {
            var lastCertSequence = 0;
            var cycleRecords = await GetCertificationEntriesForDate(certifiedDriverLogStart);

            if (cycleRecords != null && cycleRecords.Any())
            {
                var lastCert = cycleRecords.OrderBy(record => record.EventOccurredOn).LastOrDefault();

                if (lastCert != null)
                {
                    lastCertSequence = lastCert.EventCode;
                }
            }

            var nextCertNumber = lastCertSequence + 1;

            if (nextCertNumber > MAX_CERTIFICATION_COUNT)
            {
                nextCertNumber = 1;
            }

            await RecordEvent(HosEventType.RecordCertification,
                              nextCertNumber,
                              HosRecordStatus.Active,
                              HosRecordOrigin.EnteredByOperator,
                              timestamp: DateTimeOffset.Now, // Certification timestamps must be the time recorded rather than the day selected.
                              certifiedDriverLogStart: certifiedDriverLogStart,
                              certifiedDutyDayId: dutyDayId);
        }

        /// <summary>
        /// Only clears local data.
        /// </summary>
        internal static void ClearStatics()
        {
            // All three statics are reset. The next RecordEvent fetches the installation id again,
            // and handlers registered before this call stop receiving EntryAdded.
            _pendingLoggingExemptionService = null;
            ELDInstallationId = null;
            _entryAddedEventManager = new WeakEventManager<IDriverLogEntry>();
        }

        /// <summary>
        /// Created once for the type, shared by every instance, and replaced only by ClearStatics.
        /// </summary>
        private static WeakEventManager<IDriverLogEntry> _entryAddedEventManager = new WeakEventManager<IDriverLogEntry>();
    }
}
