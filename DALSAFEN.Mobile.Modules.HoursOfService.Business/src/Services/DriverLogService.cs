/*
 * Keeps the driver's hours-of-service log in step with what happens on the device and in the
 * vehicle, on top of the shared base log service. Init subscribes to session, duty-status,
 * vehicle, co-driver, motor-carrier, trip and entry-added events, and each handler turns its event
 * into a log record or a cached value. Unassigned time, drive-time assignments and edit requests
 * are first checked by overlaying them on the full log through the edit service's Overwrite, then
 * a caller callback decides, and only then are the entries saved through the command runner. A
 * periodic check fills long driving gaps with intermediate entries and persists when it last ran,
 * and NewShiftStarted is raised through a static weak event manager shared by every instance.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// Must be initialised with Init before any of its event handlers run, since the constructor
    /// only stores dependencies.
    /// </summary>
    internal class DriverLogService : BaseDriverLogService, IDriverLogService
    {
        /// <summary>
        /// Handlers go to a static WeakEventManager, so they are held weakly and shared by every
        /// instance; raising happens in DriverLogService_EntryAdded.
        /// </summary>
        public event EventHandler NewShiftStarted
        {
            add { _newShiftStartedEventManager?.AddEventHandler(value, "NewShiftStarted"); }
            remove { _newShiftStartedEventManager?.RemoveEventHandler(value, "NewShiftStarted"); }
        }

        /// <summary>
        /// Set to a fresh source when a logging-exemption change starts and completed once the
        /// event is recorded, so readers of the current exemption wait for the write instead of
        /// reading the previous shift state.
        /// </summary>
        TaskCompletionSource<bool> _loggingExemptionUpdateInProgress;

        /// <summary>
        /// Reads through the context service on each access, so it follows driver switches and is
        /// null when no driver is selected.
        /// </summary>
        protected override IDriver Driver { get { return _driverContextService?.CurrentDriver; } }
        /// <summary>
        /// Initial count of one, used by the ignition handler to wait for an earlier ignition event
        /// still being recorded.
        /// </summary>
        SemaphoreSlim _ignitionEventProcessing = new SemaphoreSlim(1);
        /// <summary>
        /// Filled on login and trip start, cleared on trip end.
        /// </summary>
        IVehicleHistoryEntry _activeTrip;
        /// <summary>
        /// Longest gap allowed after a driving or intermediate entry before an intermediate entry
        /// is generated; with the default hour, driving from 08:00 with no later change yields one
        /// at 09:00.
        /// </summary>
        public TimeSpan IntermediateDrivingEventInterval
        {
            get;
            set;
        } = TimeSpan.FromHours(1);

        /// <summary>
        /// Minimum time between two intermediate-driving checks for the same driver while not
        /// driving.
        /// </summary>
        public TimeSpan IntermediateDrivingCheckInterval
        {
            get;
            set;
        } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Storage key for the persisted IntermediateDrivingCheckHistory, so the throttle survives
        /// restarts.
        /// </summary>
        internal const string INTERMEDIATE_DRIVING_CHECK_HISTORY_KEY = "DALSAFEN.Mobile.Modules.HoursOfService.Business.Services.DriverLogService.IntermediateDrivingCheckHistory";

        readonly IDriverContextService _driverContextService;
        readonly ISecurityContextAccessor _securityContextAccessor;
        readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        readonly IVehicleContextService _vehicleContextService;
        readonly ICommandQueryRunner _runner;
        readonly IApplicationPropertiesManager<IntermediateDrivingCheckHistory> _intermediateDrivingCheckHistoryManager;
        readonly IDriverLogEditService _driverLogEditService;

        /// <summary>
        /// Most dependencies are only forwarded to the base class; the ones kept here serve the
        /// event handlers and the edit paths below.
        /// </summary>
        public DriverLogService(ISecurityContextAccessor securityConextAccessor,
                                IDutyStatusMonitoringService dutyStatusMonitoringService, IDriverContextService driverContextService,
                                IVehicleGatewayDataService vehicleGatewayDataService, IHosRulesService hosRulesService,
                                IVehicleContextService vehicleContextService, IVehicleHistoryService vehicleHistoryService,
                                IHosCalculationService hosCalculationService, IDutyExceptionDefinitionService exceptionDefinitionService,
                                IDutyExceptionHistoryService dutyExceptionHistoryService, IMapper mapper, ICommandQueryRunner runner,
                                ISequenceNumberService sequenceNumberService, ILocationDescriptionService locationDescriptionService,
                                IAppInfoService appInfoService, IXamarinEssentialsGeolocationService geolocationService, 
                                ILocationPermissionsManager locationPermissionsManager, IApplicationPropertiesManager<IntermediateDrivingCheckHistory> intermediateDrivingCheckHistoryManager,
                                IDriverLogEditService driverLogEditService)
                                : base(vehicleGatewayDataService, hosRulesService, vehicleHistoryService, hosCalculationService,
                                       exceptionDefinitionService, dutyExceptionHistoryService, driverContextService, mapper,
                                       runner, sequenceNumberService, locationDescriptionService, appInfoService, vehicleContextService,
                                       geolocationService, locationPermissionsManager)
        {
            _driverContextService = driverContextService;
            _securityContextAccessor = securityConextAccessor;
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
            _vehicleGatewayDataService = vehicleGatewayDataService;

            _vehicleContextService = vehicleContextService;
            _runner = runner;
            _intermediateDrivingCheckHistoryManager = intermediateDrivingCheckHistoryManager;
            _driverLogEditService = driverLogEditService;
        }

        /// <summary>
        /// Call once: each call adds every handler again, so a second call would record each
        /// duty-status, ignition and co-driver event twice.
        /// </summary>
        public void Init()
        {
            _securityContextAccessor.ActiveSessionChanged += SecurityContextAccessor_ActiveSessionChanged;
            _dutyStatusMonitoringService.StatusChanged += DutyStatusMonitoringService_StatusChanged;

            _vehicleContextService.CurrentVehicleChanged += CurrentVehicleChanged;

            _driverContextService.UserManuallyChangingCoDriver += UserManuallyChangingCoDriver;
            _driverContextService.UserManuallyChangedCoDriver += UserManuallyChangedCoDriver;
            _driverContextService.CurrentMotorCarrierChanged += CurrentMotorCarrierChanged;

            EntryAdded += DriverLogService_EntryAdded;

            // Trip start and end events keep _activeTrip current between logins.
            this.VehicleHistoryService.StartListeningForChanges(this);
            this.VehicleHistoryService.TripStarted += VehicleHistoryService_TripStarted;
            this.VehicleHistoryService.TripEnded += VehicleHistoryService_TripEnded;
        }

        /// <summary>
        /// The monitoring service is refreshed after the base write so its current status reflects
        /// the entry just recorded.
        /// </summary>
        public override async Task<IDriverLogEntry> RecordManualDutyStatusChange(HosOperatorDutyStatus dutyStatus, string location, string annotation,
                                                                           DateTimeOffset timestamp, int? assetId = null, Guid? originalEntryUniqueId = null)
        {
            var newEntry = await base.RecordManualDutyStatusChange(dutyStatus, location, annotation, timestamp, assetId, originalEntryUniqueId);
            await _dutyStatusMonitoringService.RefreshCurrentStatus();
            return newEntry;
        }

        /// <summary>
        /// Waits for any logging-exemption write in progress, then reads the exemption of the last
        /// shift of the last cycle; with no cycles or shifts it returns the enum default.
        /// </summary>
        public async Task<HosLoggingExemption> GetCurrentLoggingExemptionAsync()
        {
            if (_loggingExemptionUpdateInProgress?.Task != null && !_loggingExemptionUpdateInProgress.Task.IsCompleted)
                await _loggingExemptionUpdateInProgress.Task;

            var currentCycle = (await GetDriverLogCyclesAsync())?.LastOrDefault();
            return currentCycle?.Shifts?.LastOrDefault()?.LoggingExemption ?? default;
        }

        /// <summary>
        /// The completion source is replaced before the event is written, so a concurrent
        /// GetCurrentLoggingExemptionAsync blocks until TrySetResult runs.
        /// </summary>
        public async Task RecordLoggingExemptionChangeAsync(HosLoggingExemption exemption, string annotation, bool automatic = false)
        {
            _loggingExemptionUpdateInProgress = new TaskCompletionSource<bool>();
            await RecordEvent(HosEventType.LoggingExemptionChange, (int)exemption,
                                HosRecordStatus.Active, automatic ? HosRecordOrigin.AutomaticallyRecorded : HosRecordOrigin.EnteredByOperator,
                                annotation: annotation);
            _loggingExemptionUpdateInProgress.TrySetResult(true);
            // The pending-exemption service is refreshed only after the source is completed.
            await PendingLoggingExemptionService.RefreshAsync();
        }

        /// <summary>
        /// The records are passed as newData, so Overwrite itself works out which existing entries
        /// they replace and which are added.
        /// </summary>
        public Task<bool> RecordUnassignedOperationTime(IEnumerable<IUnassignedOperationRecord> unassignedOperationRecords, Func<bool, Task<bool>> afterValidated)
        {
            return OverwriteLogEntries(unassignedOperationRecords, afterValidated);
        }

        /// <summary>
        /// No newData is passed, so OverwriteLogEntries maps the assignment's added entries itself
        /// and uses its deleted entries as given instead of deriving them.
        /// </summary>
        public Task<bool> AcceptTimeAssignment(IDriveTimeAssignment assignment, Func<bool, Task<bool>> afterValidated)
        {
            return OverwriteLogEntries(null, afterValidated, assignment?.AddedEntries, assignment?.DeletedEntries);
        }

        /// <summary>
        /// Scans the last 14 days of local entries and, for each driving or intermediate entry
        /// followed by more than IntermediateDrivingEventInterval without a status change, records
        /// an intermediate entry one interval later.
        /// </summary>
        public async Task GenerateIntermediateEventsIfNeeded()
        {
            var intermediateDrivingCheckHistory = _intermediateDrivingCheckHistoryManager.Load(INTERMEDIATE_DRIVING_CHECK_HISTORY_KEY)
                                                  ?? new IntermediateDrivingCheckHistory();
            // Skips only when the same driver was checked within IntermediateDrivingCheckInterval
            // and is not driving now; checked at 10:00, a call at 10:03 returns here, one at 10:06
            // runs, and while driving every call runs.
            if (intermediateDrivingCheckHistory.LastDriverCheckedForIntermediateDriving == _driverContextService?.CurrentDriver?.Id &&
                intermediateDrivingCheckHistory.LastCheckForIntermediateDriving > DateTimeOffset.Now.Subtract(IntermediateDrivingCheckInterval) &&
                _dutyStatusMonitoringService.CurrentOperatorStatus != HosOperatorDutyStatus.Driving)
            {
                Log.Verbose("Last check for intermediate driving log checks was recent, skipping new check");
                return;
            }

            // Both guards run before the history is saved, so a check with no driver or carrier
            // does not count as a check.
            if (_driverContextService?.CurrentDriver == null)
            {
                Log.Verbose("No driver currently selected, skipping intermediate driving log generation");
                return;
            }

            if (_driverContextService?.CurrentMotorCarrier == null)
            {
                Log.Verbose("No motor carrier selected, skipping intermediate driving log generation");
                return;
            }

            // Only the last 14 days are examined.
            var startTime = DateTimeOffset.Now.AddDays(-14);
            var allEntries = await GetLocalDriverLogEntries(startTime, DateTimeOffset.Now);
            // Deferred query: Count and ElementAt below re-run it over allEntries each time they
            // are called.
            var drivingOrIntermediateEntries = allEntries?.Where(entry => entry.EventType == HosEventType.IntermediateLog ||
                                                                          (entry.EventType == HosEventType.OperatorDutyStatusChange && entry.EventCode == (int)HosOperatorDutyStatus.Driving));
            // The history is saved before any entry is generated, so calls within the check
            // interval are throttled even while this one is still writing.
            intermediateDrivingCheckHistory.LastDriverCheckedForIntermediateDriving = _driverContextService?.CurrentDriver?.Id;
            intermediateDrivingCheckHistory.LastCheckForIntermediateDriving = DateTimeOffset.Now;
            await _intermediateDrivingCheckHistoryManager.SaveAsync(INTERMEDIATE_DRIVING_CHECK_HISTORY_KEY, intermediateDrivingCheckHistory);
            if (drivingOrIntermediateEntries?.Any() ?? false)
            {
                Log.Verbose($"Checking for missing intermediate log enteries - found {drivingOrIntermediateEntries?.Count()} motion entries");
                // Count is re-evaluated each pass over the reloaded list, so new intermediate
                // entries are visited too; with entries in time order, driving from 08:00 with
                // nothing until 11:30 yields entries at 09:00, 10:00 and 11:00, then stops because
                // 11:30 minus 11:00 is under an hour.
                for (int i = 0; i < (drivingOrIntermediateEntries?.Count() ?? 0); i++)
                {
                    var motionEntry = drivingOrIntermediateEntries.ElementAt(i);
                    // The gap ends at the first later intermediate or duty-status entry of any
                    // status, or at the current time when there is none.
                    var nextChangeTimestamp = allEntries.FirstOrDefault(entry => entry.EventOccurredOn > motionEntry.EventOccurredOn
                                                    && (entry.EventType == HosEventType.IntermediateLog || entry.EventType == HosEventType.OperatorDutyStatusChange))?.EventOccurredOn ?? DateTimeOffset.Now;

                    // The comparison is strict, so a gap of exactly one interval generates
                    // nothing.
                    if (nextChangeTimestamp - motionEntry.EventOccurredOn > IntermediateDrivingEventInterval)
                    {
                        Log.Info($"DriverLogService | Saw more than {IntermediateDrivingCheckInterval} of time with no status changes after "
                            + $"{DescribeEvent(motionEntry)} Entry ID: {(motionEntry as IDriverLogEntry)?.EntryId} - generating intermediate drive time entry");
                        // The latest exemption change in the 14-day window decides the flag; any
                        // code other than Cleared counts as on exemption.
                        var lastExemptionEntry = allEntries.LastOrDefault(entry => entry.EventType == HosEventType.DutyExemptionChange);
                        bool currentlyOnExemption = lastExemptionEntry != null && lastExemptionEntry.EventCode != (int)HosDutyExemption.Cleared;
                        var intermediateEntryTimestamp = motionEntry.EventOccurredOn.Add(IntermediateDrivingEventInterval);

                        await RecordIntermediateDriverLogEntry(currentlyOnExemption, intermediateEntryTimestamp);

                        // Reloaded so later iterations and the next-change search see the entry
                        // just written.
                        allEntries = await GetLocalDriverLogEntries(startTime, DateTimeOffset.Now);
                        drivingOrIntermediateEntries = allEntries?.Where(entry => entry.EventType == HosEventType.IntermediateLog ||
                                                                      (entry.EventType == HosEventType.OperatorDutyStatusChange && entry.EventCode == (int)HosOperatorDutyStatus.Driving));
                    }
                }
            }
        }

        /// <summary>
        /// Marks created and copied entries Active and modified and removed ones Changed, checks
        /// the created and copied entries against the whole log with Overwrite, lets afterValidated
        /// have the final say, and saves every entry whose change type is not Null.
        /// </summary>
        public async Task<bool> AcceptEditRequest(IDriverLogEditRequestGroup editRequestGroup, Func<bool, Task<bool>> afterValidated)
        {
            foreach (var createEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Create))
            {
                createEntry.RecordStatus = HosRecordStatus.Active;
            }

            foreach (var modifyEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Modify))
            {
                modifyEntry.RecordStatus = HosRecordStatus.Changed;
            }

            foreach (var copyEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Copy))
            {
                copyEntry.RecordStatus = HosRecordStatus.Active;
            }

            foreach (var removeEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Remove))
            {
                removeEntry.RecordStatus = HosRecordStatus.Changed;
            }

            // The full time range is loaded so the overlay and the successor search see every
            // entry.
            var originalEntries = await GetDriverLogEntries(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);

            // Only Create and Copy entries take part in the check; Modify and Remove entries are
            // only saved with their new status.
            var newData = Mapper.Map<IEnumerable<DomainRemoteRecordedEvent>>(editRequestGroup.Entries.Where(entry => entry.ChangeType 
                                                                                                            == DriverLogEditEntryChangeType.Create || 
                                                                                                            entry.ChangeType == DriverLogEditEntryChangeType.Copy));

            // Existing and new entries are merged and sorted by start time so each new entry's
            // successor can be found.
            var newDataWithDuration = new List<IDriverLogEntry>();
            newDataWithDuration.AddRange(originalEntries ?? Enumerable.Empty<IDriverLogEntry>());
            newDataWithDuration.AddRange(newData);
            newDataWithDuration = newDataWithDuration.OrderBy(entry => entry.EventOccurredOn).ToList();

            // Each new entry ends where the next entry of either kind starts; a new entry at 10:00
            // with an existing one at 10:30 ends at 10:30, and one with nothing after it ends now.
            foreach(var entry in newData)
            {
                var successorEntry = newDataWithDuration.FirstOrDefault(e => e.EventOccurredOn > entry.EventOccurredOn);
                entry.EventEndedOn = successorEntry?.EventOccurredOn ?? DateTimeOffset.Now;
            }

            // Only the success flag of the overlay is used; a null result counts as failure.
            bool successfulEdit = _driverLogEditService.Overwrite(originalEntries, newData)?.EditSuccessful ?? false;

            // The callback's return replaces the flag outright, so it can accept an edit the check
            // failed or reject one it passed.
            if(afterValidated != null)
                successfulEdit = await afterValidated.Invoke(successfulEdit);

            if (!successfulEdit)
                return false;
            
            // Save accepted entries
            await _runner.HandleLocalCommand(new SaveDriverLogEntriesCommand()
            {
                DriverLogEntries = editRequestGroup.Entries.Where(x => x.ChangeType != DriverLogEditEntryChangeType.Null)
            });

            return true;
        }

        /// <summary>
        /// Reverses the acceptance statuses: created and copied entries become ChangeRejected,
        /// modified and removed ones return to Active, and the group is saved without any check.
        /// </summary>
        public async Task RejectEditRequest(IDriverLogEditRequestGroup editRequestGroup)
        {
            foreach (var createEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Create))
            {
                createEntry.RecordStatus = HosRecordStatus.ChangeRejected;
            }

            foreach (var modifyEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Modify))
            {
                modifyEntry.RecordStatus = HosRecordStatus.Active;
            }

            foreach (var copyEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Copy))
            {
                copyEntry.RecordStatus = HosRecordStatus.ChangeRejected;
            }

            foreach (var removeEntry in editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Remove))
            {
                removeEntry.RecordStatus = HosRecordStatus.Active;
            }

            await _runner.HandleLocalCommand(new SaveDriverLogEntriesCommand()
            {
                DriverLogEntries = editRequestGroup.Entries.Where(x => x.ChangeType != DriverLogEditEntryChangeType.Null)
            });
        }

        /// <summary>
        /// Acts only on login by a user with HOS access; logout is not recorded here.
        /// </summary>
        async void SecurityContextAccessor_ActiveSessionChanged(object sender, EventArgs e)
        {
            var statusEvent = _securityContextAccessor.IsActiveSession() ? HosSessionStatus.Login : HosSessionStatus.Logout;
            if (statusEvent == HosSessionStatus.Login && Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
            {
                // Looks back seven days for co-driver change entries of the current driver.
                var recentCoDriverEntries = await GetCoDriverChangeEntries(DateTimeOffset.Now.AddDays(-7), DateTimeOffset.Now);
                // Ordered by time explicitly so LastOrDefault gives the latest change.
                var lastEntry = recentCoDriverEntries?.OrderBy(x => x.EventOccurredOn)?.LastOrDefault();

                if (lastEntry != null && lastEntry.EventCode == 0) //Ended up on Single
                {
                    Log.Verbose($"DriverLogService | Saw {statusEvent}, recording to driver log");
                    // CoOperatorId falls back to 0 when missing.
                    await _driverContextService.SetCurrentCoDriverAsync(lastEntry.CoOperatorId.GetValueOrDefault(), false);
                }

                // Caches the vehicle history service's current trip at login.
                _activeTrip = await VehicleHistoryService.GetCurrentAsync();
            }
        }

        /// <summary>
        /// The origin follows the event's AutomaticallyRecorded flag.
        /// </summary>
        async void DutyStatusMonitoringService_StatusChanged(object sender, IOperatorDutyStatusEvent e)
        {
            await RecordDutyStatusChange(e.Status, e.AutomaticallyRecorded ? HosRecordOrigin.AutomaticallyRecorded : HosRecordOrigin.EnteredByOperator);
        }

        /// <summary>
        /// Unsubscribing from the previous vehicle first keeps readings from two vehicles, or
        /// duplicate handlers, from being recorded.
        /// </summary>
        void CurrentVehicleChanged(IMotorCarrierVehicle previousVehicle, IMotorCarrierVehicle newVehicle)
        {
            IgnoreBluetoothEvent(previousVehicle);
            ListenToBluetoothEvents(newVehicle);
        }

        /// <summary>
        /// Only removal is recorded on the changing event, before the switch; an added co-driver is
        /// recorded on the changed event, once known.
        /// </summary>
        async void UserManuallyChangingCoDriver(object sender, IDriver coDriver)
        {
            if(coDriver == null)
            {
                await RecordCoDriverRemoved();
            }
        }

        async void UserManuallyChangedCoDriver(object sender, IDriver coDriver)
        {
            if(coDriver != null)
            {
                await RecordCoDriverAdded(coDriver);
            }
        }

        /// <summary>
        /// A new carrier records a login; otherwise a logout is recorded with the previous carrier
        /// and user ids, even when either is null, after logging the gap.
        /// </summary>
        async void CurrentMotorCarrierChanged(object sender, MotorCarrierChangedEventArgs e)
        {
            Log.Verbose("DriverLogService | Saw Motor Carrier Changed Event, recording to driver log");

            if(e.NewMotorCarrier != null)//Switched to a Motor Carrier
            {
                await RecordSessionChange(HosSessionStatus.Login);
                return;
            }
            else if(e?.PreviousMotorCarrier?.Id == null || _securityContextAccessor?.User?.Id == null)
            {
                Log.Info($"Could not properly record logout | prevMotorCarrier [{e?.PreviousMotorCarrier?.Id.ToString() ?? "null"}] Operator [{_securityContextAccessor?.User?.Id.ToString() ?? "null"}]"); 
            }

            await RecordSessionChange(HosSessionStatus.Logout, e?.PreviousMotorCarrier?.Id, _securityContextAccessor?.User?.Id);
        }
        /// <summary>
        /// Only connected vehicles with a monitor can be followed; any other vehicle, including
        /// null, logs an error and gets no handlers.
        /// </summary>
        void ListenToBluetoothEvents(IMotorCarrierVehicle vehicle)
        {
            if(vehicle is IConnectedMotorCarrierVehicle connectedVehicle && connectedVehicle?.Monitor != null)
            {
                connectedVehicle.Monitor.IgnitionStateUpdated += Monitor_IgnitionStateUpdated;
                connectedVehicle.Monitor.LocationUpdated += Monitor_LocationUpdated;
                connectedVehicle.Monitor.NewReading += Monitor_NewEngineReading;
            }
            else
                Log.Error("Unable to Listen To Bluetooth Events");
        }

        /// <summary>
        /// Quietly does nothing for vehicles that were never subscribed.
        /// </summary>
        void IgnoreBluetoothEvent(IMotorCarrierVehicle vehicle)
        {
            if (vehicle is IConnectedMotorCarrierVehicle connectedVehicle && connectedVehicle?.Monitor != null)
            {
                connectedVehicle.Monitor.IgnitionStateUpdated -= Monitor_IgnitionStateUpdated;
                connectedVehicle.Monitor.LocationUpdated -= Monitor_LocationUpdated;
                connectedVehicle.Monitor.NewReading -= Monitor_NewEngineReading;
            }
        }

        /// <summary>
        /// Waits up to ten seconds for an earlier ignition event still being recorded before
        /// handling this one.
        /// </summary>
        async void Monitor_IgnitionStateUpdated(object sender, IIgnitionStateChangeMessage e)
        {
            await _ignitionEventProcessing.WaitAsync((int)TimeSpan.FromSeconds(10).TotalMilliseconds);

            try
            {
                // Ignition times in 2020 or earlier are dropped, and errors are logged here
                // because an async void handler has no caller to catch them.
                if (e.LastIgnitionEventTime.Year > 2020)
                {
                    await RecordIgnitionStateChange(sender as IMotorCarrierVehicle, e.IgnitionOn, e.LastIgnitionEventTime);
                    Log.Debug($"Ignition State Updated. Ignition On: {e.IgnitionOn}");
                }
                else
                {
                    Log.Debug($"Ignored ignition state change with very old timestamp");
                }

            }catch(Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                // Released in finally so a failed recording does not block later ignition events.
                _ignitionEventProcessing.Release();
            }

        }

        /// <summary>
        /// The sender is passed as the vehicle; a sender that is not an IMotorCarrierVehicle
        /// arrives as null.
        /// </summary>
        async void Monitor_LocationUpdated(object sender, ILocation e)
        {
            await _vehicleGatewayDataService.RecordLocation(sender as IMotorCarrierVehicle, e);
            Log.Debug($"Location Updated. Lat/Lon: {e.Latitude} {e.Longitude} Speed: {e.Speed} Moving: {e.Moving}");
        }

        /// <summary>
        /// Failures are logged with the vehicle name, id and reading timestamp instead of escaping
        /// the async void handler.
        /// </summary>
        async void Monitor_NewEngineReading(object sender, IEngineControlModuleReading e)
        {
            try
            {
                await _vehicleGatewayDataService.RecordEngineReading(sender as IMotorCarrierVehicle, e);
                Log.Debug($"New Engine Reading. Odometer: {e.EngineOdometer} | {e.DerivedOdometer} Total Engine Hours: {e.TotalEngineHours}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Recording engine reading for {(sender as IMotorCarrierVehicle)?.Name} [{(sender as IMotorCarrierVehicle)?.Id}] for reading from {e?.Timestamp}");
            }
        }

        /// <summary>
        /// Runs after every added entry: clears the co-driver when the shift changed, then raises
        /// NewShiftStarted when the latest shift's last section is an active duty period holding
        /// only this single duty-status entry.
        /// </summary>
        async void DriverLogService_EntryAdded(object sender, IDriverLogEntry e)
        {
            await ClearCoDriverIfShiftHasChanged();

            var shift = (await GetDriverLogCyclesAsync())?.LastOrDefault()?.Shifts?.LastOrDefault();
            if (shift?.Sections?.LastOrDefault()?.SectionType == HosDriverLogSectionType.ActiveDutyPeriod)
            {
                if (shift?.AllEntries?.Count() == 1 && e.EventType == HosEventType.OperatorDutyStatusChange)
                {
                    _newShiftStartedEventManager?.HandleEvent(this, new EventArgs(), "NewShiftStarted");
                }
            }
        }

        void VehicleHistoryService_TripEnded(object sender, TripChangedEventArgs e)
        {
            _activeTrip = null;
        }

        void VehicleHistoryService_TripStarted(object sender, TripChangedEventArgs e)
        {
            _activeTrip = e.Trip;
        }

        /// <summary>
        /// Needs a current driver, since Driver.Id is read with no null check.
        /// </summary>
        public async Task<IEnumerable<ILocalDriverLogEntry>> GetCoDriverChangeEntries(DateTimeOffset start, DateTimeOffset stop)
        {
            return await _runner.HandleLocalQuery<GetCoDriverChangeEntriesQuery, IEnumerable<ILocalDriverLogEntry>>(new GetCoDriverChangeEntriesQuery
            {
                Start = start,
                Stop = stop,
                OperatorId = Driver.Id
            });
        }

        /// <summary>
        /// True only when the list is non-empty and one entry, or the Original of a
        /// DriverLogEntryWithOriginal, has the EntryId of the latest duty-status change since the
        /// last cycle reset.
        /// </summary>
        public async Task<bool> ContainsMostRecentStatus(IEnumerable<IDriverLogEntry> entries)
        {
            if(entries?.Any() == true)
            {
                var lastStatusChange = (await GetDriverLogEntriesSinceCycleResetAsync())?.LastOrDefault(entry => entry.EventType == HosEventType.OperatorDutyStatusChange);
                return lastStatusChange != null && entries.Any(entry => entry.EntryId == lastStatusChange.EntryId ||
                                       (entry as DriverLogEntryWithOriginal)?.Original?.EntryId == lastStatusChange.EntryId) == true;
            }

            return false;
        }

        /// <summary>
        /// Refreshes the monitoring service after the base write so the exemption is reflected in
        /// the current status.
        /// </summary>
        public override async Task RecordExemptionChange(HosDutyExemption exemption, string annotation, HosOperatorDutyStatus? exemptionStatus)
        {
            await base.RecordExemptionChange(exemption, annotation, exemptionStatus);
            await _dutyStatusMonitoringService.RefreshCurrentStatus();
        }

        /// <summary>
        /// Same refresh after clearing, for the same reason.
        /// </summary>
        public override async Task RecordLastExemptionCleared()
        {
            await base.RecordLastExemptionCleared();
            await _dutyStatusMonitoringService.RefreshCurrentStatus();
        }

        /// <summary>
        /// Shared path for unassigned time and drive-time assignments: overlays newData on the
        /// whole log, lets afterValidated veto, then marks replaced entries inactive, saves new
        /// ones and reports a changed last entry.
        /// </summary>
        async Task<bool> OverwriteLogEntries(IEnumerable<IAutoRecordedEvent> newData, Func<bool, Task<bool>> afterValidated,
                                       IEnumerable<IDriverLogEntry> addedEntries = null, IEnumerable<IDriverLogEntry> deletedEntries = null)
        {
            var originalEntries = await GetDriverLogEntries(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            // Assignments arrive with only addedEntries, so those are mapped into recorded events
            // to serve as newData.
            if (newData == null && addedEntries != null)
                newData = Mapper.Map<IEnumerable<DomainRemoteRecordedEvent>>(addedEntries);

            var editResult = _driverLogEditService.Overwrite(originalEntries, newData);
            if (editResult?.EditSuccessful == false)
                Log.Warning(editResult.Message);

            bool finalizeEdits = true;
            // Without a callback the edit is finalised by default; the callback receives false
            // when Overwrite returned null.
            if(afterValidated != null)
                finalizeEdits = await afterValidated.Invoke(editResult?.EditSuccessful ?? false);

            if (!finalizeEdits)
                return false;

            // Even when the callback approves, nothing is written unless the overlay succeeded, so
            // the callback can only veto here, unlike in AcceptEditRequest.
            if (editResult?.EditSuccessful ?? false)
            {
                // The edit window runs from the earliest start to the latest end in newData; a
                // null newData spans all time.
                DateTimeOffset editStartTime = newData?.Select(entry => entry.EventOccurredOn)?.OrderBy(date => date)?
                                                                  .FirstOrDefault() ?? DateTimeOffset.MinValue;
                DateTimeOffset editEndTime = newData?.Select(entry => entry.EventEndedOn)?.OrderBy(date => date)?
                                                                 .LastOrDefault() ?? DateTimeOffset.MaxValue;
                // Original entries starting inside the window are those the edit may have
                // replaced.
                var requestedEntries = originalEntries?.Where(entry => entry.EventOccurredOn >= editStartTime && entry.EventOccurredOn <= editEndTime);
                // Unless given, deleted entries are the in-window originals missing from the
                // overlay result.
                deletedEntries ??= requestedEntries?.Except(editResult.Results);
                // Unless given, added entries are results with an empty EntryId, which
                // ApplyLogEntryChanges replaces with fresh ids.
                addedEntries ??= editResult.Results?.Where(entry => entry.EntryId == Guid.Empty)
                                                    .ToList();
                await ApplyLogEntryChanges(addedEntries, deletedEntries);

                // A different last entry id after the edit means a new entry ended the log, so it
                // is reported through OnEntryAdded.
                Guid? lastEntryId = originalEntries.LastOrDefault()?.EntryId;
                Guid? currentLastEntryId = editResult.Results?.LastOrDefault()?.EntryId;

                if(lastEntryId != currentLastEntryId)
                {
                    OnEntryAdded(editResult.Results.LastOrDefault());
                }

                var logString = $"Applied drive time assignment to log. Assignment started at ";
                // The log wording depends on whether the edit came from unassigned operation
                // records.
                if (newData?.Any(record => record is IUnassignedOperationRecord) == true)
                    logString = $"Applied unassigned drive time to log. Unassigned time started at ";
                Log.Info($"{logString}{newData?.FirstOrDefault()?.EventOccurredOn}");
            }
            else
            {
                Log.Error(editResult?.Message ?? "_driverLogEditService.Overwrite() returned NULL unexpectedly");
            }

            return editResult?.EditSuccessful ?? false;
        }

        /// <summary>
        /// Marks each deleted entry inactive one by one, then stamps and saves all added entries in
        /// one command; deletedEntries must not be null.
        /// </summary>
        async Task ApplyLogEntryChanges(IEnumerable<IDriverLogEntry> addedEntries, IEnumerable<IDriverLogEntry> deletedEntries)
        {
            foreach (var entry in deletedEntries)
            {
                await MarkEntryAsInactive(entry);
            }

            // With no current carrier the entries get carrier id 0.
            int motorCarrierId = _driverContextService?.CurrentMotorCarrier?.Id ?? default(int);

            if (addedEntries?.Any() == true)
            {
                string log = string.Empty;
                foreach(IDriverLogEntry entry in addedEntries)
                {
                    entry.ELDInstallationId = ELDInstallationId;
                    // Each added entry gets a new GUID and its own next sequence number, so ids
                    // from the overlay result are never kept.
                    entry.EntryId = Guid.NewGuid();
                    entry.MotorCarrierId = motorCarrierId;
                    entry.OperatorId = Driver?.Id ?? default;
                    // Distance since the last coordinate is set to -1.
                    entry.DistanceSinceLastCoordinate = -1;
                    entry.SequenceId = (int)(await SequenceNumberService.GetNextSequenceNumberAsync());
                    entry.RecordStatus = HosRecordStatus.Active;

                    // Only entries without a description get one generated from coordinates, and
                    // their source is marked accordingly.
                    if (string.IsNullOrEmpty(entry.LocationDescription))
                    {
                        await LocationDescriptionService.SetLocationDescriptionAsNeeded(entry);
                        entry.LocationDescriptionSource = HosLocationDescriptionSource.GenerateFromLatLon;
                    }

                    log += DescribeEvent(entry) + $" {entry?.EntryId}\r\n";
                }
                await _runner.HandleLocalCommand(new SaveDriverLogEntriesCommand()
                {
                    DriverLogEntries = addedEntries
                });

                Log.Info("DriverLogService | Recorded Driver Log Entries:\r\n" + log);
            }
        }

        /// <summary>
        /// Replacing the static manager drops every NewShiftStarted subscriber of every instance at
        /// once.
        /// </summary>
        internal static void ClearNewShiftListeners()
        {
            _newShiftStartedEventManager = new WeakEventManager();
        }

        /// <summary>
        /// Static, so all instances and ClearNewShiftListeners share one subscriber list.
        /// </summary>
        static WeakEventManager _newShiftStartedEventManager = new WeakEventManager();
    }
}
