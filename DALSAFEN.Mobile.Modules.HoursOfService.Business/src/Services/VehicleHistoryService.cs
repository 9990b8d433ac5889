/*
 * Records which vehicle and trailer the current driver is using as a series of trip entries, read
 * and written through local queries and commands. A trip ends and a new one starts when the
 * vehicle context changes, when the session becomes inactive, or when a new shift begins after the
 * latest trip. Each of these updates passes through UpdateCurrentVehicleAndTrailer, which raises
 * the static TripEnded and TripStarted events that every instance shares. The stored trips are
 * also turned into driver log vehicles, with odometers taken from engine readings for Bluetooth
 * trips. Unsynced trips are uploaded online one at a time, and trips older than MaxHistoryAge are
 * purged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class VehicleHistoryService : IVehicleHistoryService, IPurgeHistoryService, IDataSyncService<IVehicleHistoryEntryWithOdometer>
    {
        /// <summary>
        /// Subscriptions go to a static event, so a handler added through any instance hears trips
        /// started by every instance until ClearStatics drops it.
        /// </summary>
        public event EventHandler<TripChangedEventArgs> TripStarted
        {
            add { InternalTripStarted += value; }
            remove { InternalTripStarted -= value; }
        }

        private static event EventHandler<TripChangedEventArgs> InternalTripStarted;

        public event EventHandler<TripChangedEventArgs> TripEnded
        {
            add { InternalTripEnded += value; }
            remove { InternalTripEnded -= value; }
        }

        private static event EventHandler<TripChangedEventArgs> InternalTripEnded;

        /// <summary>
        /// Width of the window after a trip's start in which GetStartOdometer looks for the first
        /// engine reading.
        /// </summary>
        private static TimeSpan MaxStartOdometerOffset = TimeSpan.FromMinutes(2.0);

        /// <summary>
        /// Age beyond which PurgeHistory deletes trips; with the default, anything started more
        /// than seven days before the purge is removed.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(7.0);

        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IMotorCarrierListService _motorCarrierListService;
        private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IDriverContextService _driverContextService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IHosRulesService _hosRulesService;
        private readonly IMapper _mapper;

        private readonly ICommandQueryRunner _runner;

        /// <summary>
        /// Set only by StartListeningForChanges; the new-shift handler reads the current driver log
        /// cycle through it.
        /// </summary>
        private IDriverLogService _driverLogService;

        /// <summary>
        /// Single-slot semaphore taken at the start of UpdateCurrentVehicleAndTrailer and released
        /// at its end.
        /// </summary>
        private SemaphoreSlim _isUpdatingHistory = new SemaphoreSlim(1);

        public VehicleHistoryService(
            IVehicleGatewayDataService vehicleGatewayDataService,
            IMotorCarrierListService motorCarrierListService,
            IMotorCarrierVehicleListService motorCarrierVehicleListService,
            IVehicleContextService vehicleContextService,
            IDriverContextService driverContextService,
            ISecurityContextAccessor securityContextAccessor,
            IHosRulesService hosRulesService,
            IMapper mapper,
            ICommandQueryRunner runner)
        {
            _motorCarrierListService = motorCarrierListService;
            _motorCarrierVehicleListService = motorCarrierVehicleListService;
            _vehicleContextService = vehicleContextService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _driverContextService = driverContextService;
            _securityContextAccessor = securityContextAccessor;
            _hosRulesService = hosRulesService;
            _mapper = mapper;
            _runner = runner;
        }

        /// <summary>
        /// Takes the trip with the latest start and returns it only while it is still open (no end
        /// time); an ended latest trip, or an empty history, yields null.
        /// </summary>
        public async Task<IVehicleHistoryEntry> GetCurrentAsync()
        {
            var history = await _runner.HandleLocalQuery<GetVehicleHistoryQuery, IEnumerable<IVehicleHistoryEntry>>(new GetVehicleHistoryQuery(_driverContextService.CurrentDriver));
            var record = history?.OrderBy((record) => record.StartDateTime)?.LastOrDefault();
            return record?.EndDateTime == null ? record : null;
        }

        /// <summary>
        /// Maps every stored trip to a driver log vehicle and attaches the fleet vehicle and
        /// trailer whose ids match the trip's asset and trailer ids.
        /// </summary>
        public async Task<IEnumerable<IDriverLogVehicle>> GetDriverLogVehicles()
        {
            var history = await _runner.HandleLocalQuery<GetVehicleHistoryQuery, IEnumerable<IVehicleHistoryEntry>>(new GetVehicleHistoryQuery(_driverContextService.CurrentDriver));
            var knownVehicles = await _motorCarrierVehicleListService.GetCurrentMotorCarrierFleetAsync();
            var knownTrailers = await _motorCarrierVehicleListService.GetCurrentMotorCarrierTrailersAsync();
            var historyVehicleIds = history.Select((historyEntry) => historyEntry.AssetId).Distinct();
            knownVehicles.Where((vehicle) => historyVehicleIds.Contains(vehicle.Id));
            // The lambda captures knownVehicles by reference, so calling it again after the list
            // is extended matches vehicles from the added fleets too.
            Func<List<DomainDriverLogVehicle>> buildOutput = () => history
                .Select(entry =>
                {
                    var entryVehicle = knownVehicles.FirstOrDefault((vehicle) => vehicle.Id == entry.AssetId);
                    var entryTrailer = knownTrailers.FirstOrDefault((trailer) => trailer.Id == entry.TrailerId);
                    // A trailer that is not in the fleet but has a stored name still shows by
                    // name, through an asset that has no id.
                    if (entryTrailer == null && !string.IsNullOrEmpty(entry.TrailerName))
                    {
                        entryTrailer = new DomainMotorCarrierAsset()
                        {
                            Name = entry.TrailerName,
                        };
                    }
                    return _mapper.Map<DomainDriverLogVehicle>(entry, (opt) => opt.AfterMap((src, dest) =>
                    {
                        dest.Trailer = entryTrailer;
                        dest.Vehicle = entryVehicle;
                    }));
                })
                .ToList();
            var output = buildOutput();
            // When any trip has no matching vehicle in the current fleet, the other available
            // carriers' fleets are searched.
            if (output?.Any((record) => record?.Vehicle == null) ?? false)
            {
                var knownCarriers = (await _motorCarrierListService.GetAvailableMotorCarriersAsync(false))?.ToList();
                // The loop stops once every trip has a vehicle or the carriers run out; the
                // current carrier is skipped because its fleet came from the current-fleet call
                // above.
                for (int i = 0; i < knownCarriers.Count && output.Any((record) => record.Vehicle == null); i++)
                {
                    if(_driverContextService.CurrentMotorCarrier?.Id != knownCarriers[i].Id)
                    {
                        var fleet = await _motorCarrierVehicleListService.GetMotorCarrierFleetAsync(knownCarriers[i]);
                        knownVehicles = knownVehicles.Concat(fleet);
                        output = buildOutput();
                    }
                }
            }
            foreach (var entry in output)
            {
                // Only Bluetooth trips get their odometers from the vehicle's engine readings;
                // other trips keep whatever the mapping set.
                if (entry?.IsBluetooth == true)
                {
                    var readings = _vehicleGatewayDataService.GetAllEngineReadings(entry.Vehicle);
                    if (readings != null && readings.Any())
                    {
                        entry.StartingOdometer = GetStartOdometer(readings, entry.StartDateTime);
                        entry.EndingOdometer = GetEndOdometer(readings, entry.EndDateTime);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Returns the first reading between the start and two minutes after it; if that gives 0,
        /// it falls back to the latest reading at or before the start. For a 10:00 start with
        /// readings of 1000 at 9:58 and 1005 at 10:01, the result is 1005; without the 10:01
        /// reading it is 1000. A null start gives 0.
        /// </summary>
        public decimal? GetStartOdometer(IEnumerable<IEngineControlModuleReading> readings, DateTimeOffset? timestamp)
        {
            if (timestamp != null)
            {
                var adjustedTimestamp = (timestamp ?? DateTimeOffset.MinValue).Add(MaxStartOdometerOffset);
                var matchingReading = readings?
                .Where((reading) => reading.Timestamp >= timestamp && reading.Timestamp <= adjustedTimestamp)?
                .OrderBy((reading) => reading.Timestamp)?
                .FirstOrDefault();
                var reading = GetOdometer(matchingReading);
                if (reading == 0m)
                {
                    var lastReading = readings?
                    .Where((reading) => reading.Timestamp <= timestamp)?
                    .OrderBy((reading) => reading.Timestamp)?
                    .LastOrDefault();
                    reading = GetOdometer(lastReading);
                }
                return reading;
            }
            return 0m;
        }

        /// <summary>
        /// Uses the latest reading at or before the end time; an open trip (null end) gives 0.
        /// </summary>
        public decimal? GetEndOdometer(IEnumerable<IEngineControlModuleReading> readings, DateTimeOffset? endTimestamp)
        {
            if (endTimestamp != null)
            {
                var matchingReading = readings?
                .Where((reading) => reading.Timestamp <= endTimestamp)?
                .OrderBy((reading) => reading.Timestamp)?
                .LastOrDefault();
                var reading = GetOdometer(matchingReading);
                return reading;
            }
            return 0m;
        }

        /// <summary>
        /// The cutoff is the current local time minus MaxHistoryAge; the local command deletes the
        /// trips older than it.
        /// </summary>
        public Task PurgeHistory()
        {
            var thresholdTimestamp = DateTimeOffset.Now.Subtract(MaxHistoryAge);
            return _runner.HandleLocalCommand<PurgeVehicleHistoryCommand>(new PurgeVehicleHistoryCommand()
            {
                PurgeHistoryOlderThan = thresholdTimestamp
            });
        }

        /// <summary>
        /// Must run before a NewShiftStarted event reaches the handler, which calls the driver log
        /// service stored here.
        /// </summary>
        public void StartListeningForChanges(IDriverLogService driverLogService)
        {
            _driverLogService = driverLogService;
            _driverLogService.NewShiftStarted += DriverLogService_NewShiftStarted;
        }

        /// <summary>
        /// Finds the start of the last rest-period or shift-reset section across all shifts and
        /// adds the rule set's minimum reset hours. If that section is missing, or the reset ends
        /// after the latest trip began, the current vehicle and trailer are recorded as a forced
        /// new trip. For example, with a reset starting at 20:00 and a 10-hour minimum, the reset
        /// ends at 06:00: a trip that started at 05:00 is restarted, while one that started at
        /// 07:00 is kept. With no trips at all, the lifted comparison is false and only the log
        /// line runs.
        /// </summary>
        private async void DriverLogService_NewShiftStarted(object sender, EventArgs e)
        {
            var mostRecentTrip = await GetMostRecentTripAsync();
            var currentDriverLog = await _driverLogService.GetCurrentDriverLogCycleAsync();
            var currentShift = currentDriverLog?.Shifts?.SelectMany((shift) => shift.Sections)?.LastOrDefault((section) => section.SectionType == HosDriverLogSectionType.RestPeriod || section.SectionType == HosDriverLogSectionType.ShiftReset)?.Start;
            var hosRuleSet = _hosRulesService.GetCurrentRuleSet();
            var hoursTillNewShift = TimeSpan.FromHours((double)hosRuleSet.MinShiftResetHours);
            var newShiftStart = currentShift + hoursTillNewShift;
            if (newShiftStart == null || newShiftStart > mostRecentTrip?.StartDateTime)
            {
                UpdateCurrentVehicleAndTrailer(_vehicleContextService.CurrentVehicle, _vehicleContextService.CurrentTrailer, true);
            }
            else
            {
                Log.Info($"VehicleHistoryService - New shift started, but No previous shift reset found or last trip started after previous shift reset. Not resetting the trip with new shift start.");
            }
        }

        /// <summary>
        /// Subscribes to vehicle and trailer changes and to session changes, then records a null
        /// vehicle and trailer. That call ends any trip still left open and starts none.
        /// </summary>
        public void StartRecordingVehicleContextChanges()
        {
            _vehicleContextService.CurrentVehicleOrTrailerChanged += (vehicle, trailer) =>
            {
                UpdateCurrentVehicleAndTrailer(vehicle, trailer);
            };
            _securityContextAccessor.ActiveSessionChanged += (sender, e) =>
            {
                // Reacts only when the session has become inactive, ending the open trip without
                // starting another.
                if(!_securityContextAccessor?.IsActiveSession() ?? false)
                {
                    UpdateCurrentVehicleAndTrailer(null, null, false);
                }
            };
            UpdateCurrentVehicleAndTrailer(null, null);
        }

        private void UpdateCurrentVehicleAndTrailer(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer)
        {
            UpdateCurrentVehicleAndTrailer(vehicle, trailer, false);
        }

        /// <summary>
        /// Latest trip by start time, whether open or ended.
        /// </summary>
        private async Task<IVehicleHistoryEntry> GetMostRecentTripAsync()
        {
            var history = await _runner.HandleLocalQuery<GetVehicleHistoryQuery, IEnumerable<IVehicleHistoryEntry>>(new GetVehicleHistoryQuery(_driverContextService.CurrentDriver));
            return history?.OrderBy((record) => record.StartDateTime)?.LastOrDefault();
        }

        /// <summary>
        /// Waits up to five seconds for the semaphore, then compares the requested equipment with
        /// the latest trip to decide whether to end that trip and start a new one.
        /// </summary>
        private async void UpdateCurrentVehicleAndTrailer(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer, bool isNewShift)
        {
            await _isUpdatingHistory.WaitAsync(5000);
            var latestRecord = await GetMostRecentTripAsync();
            var currentVehicleIsBluetooth = vehicle is IConnectedMotorCarrierVehicle bluetoothVehicle && bluetoothVehicle?.Monitor != null;
            // The same vehicle id still counts as a change when its Bluetooth status differs from
            // the stored trip, e.g. when the monitor connects.
            var vehicleChanging = latestRecord?.AssetId != vehicle?.Id || latestRecord?.IsBluetooth != currentVehicleIsBluetooth;

            // The trailer counts as changed if either its id or its name differs.
            var trailerChanging = latestRecord?.TrailerId != trailer?.Id || !string.Equals(latestRecord?.TrailerName, trailer?.Name);
            // True when the latest trip has already ended and at least one piece of equipment is
            // unchanged. Selecting the same vehicle again after a session end closed its trip
            // therefore opens a fresh trip.
            var newTripSameEquipment = (!vehicleChanging || !trailerChanging) && (latestRecord?.EndDateTime != null) ;

            if (vehicleChanging || trailerChanging || isNewShift || newTripSameEquipment)
            {
                if (latestRecord != null)
                {
                    // Only an open trip is closed; its end is stamped with the current time and
                    // saved before the TripEnded event fires.
                    if (latestRecord.EndDateTime == null)
                    {
                        latestRecord.EndDateTime = DateTimeOffset.Now;
                        await _runner.HandleLocalCommand<SaveVehicleHistoryCommand>(new SaveVehicleHistoryCommand(latestRecord, _driverContextService.CurrentDriver, false));
                        Log.Info($"VehicleHistoryService - Ending trip {latestRecord.MobileId} - " +
                            $"Marked end time of using vehicle [{latestRecord.AssetId}] and trailer " +
                            $"{latestRecord.TrailerName} [{latestRecord.TrailerId}] at {latestRecord.EndDateTime}");
                        InternalTripEnded?.Invoke(this, new TripChangedEventArgs(latestRecord, vehicleChanging, trailerChanging));
                    }
                }
                // A new trip is created only when there is a vehicle or a trailer; a trip with
                // only a trailer stores asset id 0.
                if (vehicle != null || trailer != null)
                {
                    var newRecord = new DomainVehicleHistoryEntry()
                    {
                        StartDateTime = DateTimeOffset.Now,
                        IsBluetooth = currentVehicleIsBluetooth,
                        TrailerId = trailer?.Id,
                        TrailerName = trailer?.Name,
                        AssetId = vehicle?.Id ?? 0,
                        MobileId = Guid.NewGuid(),
                    };
                    await _runner.HandleLocalCommand<SaveVehicleHistoryCommand>(new SaveVehicleHistoryCommand(newRecord, _driverContextService.CurrentDriver));
                    Log.Info($"VehicleHistoryService - Starting trip {newRecord.MobileId} - " +
                                  $"Recorded current vehicle: {vehicle?.Name} [{vehicle?.Id}] with trailer: {trailer?.Name} [{trailer?.Id}]");
                    if (!vehicleChanging && !trailerChanging)
                    {
                        if (isNewShift)
                        {
                            Log.Info($"VehicleHistoryService - Vehicle and Trailer did not change, but forcing new trip start due to new shift");
                        }
                        else if (newTripSameEquipment)
                        {
                            Log.Info($"VehicleHistoryService - Vehicle and Trailer did not change, but forcing new trip start as previous trip already ended");
                        }
                    }
                    // A forced restart (new shift or equipment reselected after an end) is
                    // reported to listeners as both vehicle and trailer having changed.
                    InternalTripStarted?.Invoke(this, new TripChangedEventArgs(newRecord, vehicleChanging || isNewShift || newTripSameEquipment, trailerChanging || isNewShift || newTripSameEquipment));
                }
            }
            _isUpdatingHistory.Release();
        }

        /// <summary>
        /// Prefers the engine odometer, then the derived one; a null reading or two non-positive
        /// values give 0.
        /// </summary>
        private decimal? GetOdometer(IEngineControlModuleReading reading)
        {
            if (reading?.EngineOdometer > 0.0m)
            {
                return reading?.EngineOdometer;
            }
            else if (reading?.DerivedOdometer > 0m)
            {
                return reading?.DerivedOdometer;
            }
            return 0m;
        }

        /// <summary>
        /// Uploads unsynced trips that have a vehicle id one by one and marks each synced only
        /// after a successful online save, so failed trips are retried on the next upload.
        /// </summary>
        public async Task UploadAsync()
        {
            var records = (await GetDriverLogVehicles())?.Where((entry) => !entry.IsSynced && entry.VehicleId != 0);
            if (records != null && records.Any())
            {
                var query = new SaveVehicleHistoryCommand(null, _driverContextService.CurrentDriver);
                foreach (var entry in records)
                {
                    if (entry is IVehicleHistoryEntryWithOdometer trip)
                    {
                        var resp = await _runner.HandleOnlineCommand(new SaveEntityCommand<IVehicleHistoryEntryWithOdometer>(trip));
                        if (resp?.IsSuccessful ?? false)
                        {
                            await _runner.HandleLocalCommand(new MarkVehicleHistoryEntryAsSyncedCommand(trip.MobileId, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trips are only recorded on the device, so there is nothing to download.
        /// </summary>
        public Task DownloadAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops every handler attached to the shared static trip events.
        /// </summary>
        internal static void ClearStatics()
        {
            InternalTripStarted = null;
            InternalTripEnded = null;
        }
    }
}
