using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using DALSAFEN.Shared.XamarinForms.Models;
namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// Fields here are read and written from event handlers, engine readings, the stop-delay task
    /// and both loops without locks; only the reconnect flag uses Interlocked.
    /// </summary>
    internal class DutyStatusMonitoringService : IDutyStatusMonitoringService
    {
        #region Backing Fields

        /// <summary>
        /// Set by StartMonitoring; RefreshCurrentStatus dereferences it directly, so that method
        /// can only run after StartMonitoring.
        /// </summary>
        private IDriverLogService _driverLogService;
        /// <summary>
        /// Holds the bound vehicle only when it implements IConnectedMotorCarrierVehicle, otherwise
        /// null; engine readings from any other source are ignored while it is null or different.
        /// </summary>
        private IConnectedMotorCarrierVehicle _connectedVehicle;
        /// <summary>
        /// True when the last accepted engine reading had a speed above zero, even below the
        /// driving limit; it is cleared on vehicle change and on ignition off, and is read as the
        /// previous state to detect a stop.
        /// </summary>
        private bool _vehicleIsMoving;
        /// <summary>
        /// Non-null while a stop-delay task is pending, which keeps a second stop from scheduling
        /// another; the task nulls it when it finishes.
        /// </summary>
        private Task _autoChangeStatusWhenVehicleStoppedTask;
        /// <summary>
        /// Created fresh by each reconnect loop and completed by a driver or vehicle change to cut
        /// the wait between attempts short; before any loop has run it is null and those
        /// completions do nothing.
        /// </summary>
        private TaskCompletionSource<bool> _vehicleOrDriverChanged;
        /// <summary>
        /// Non-null while an over-limit engine reading is being handled; a reading arriving
        /// meanwhile waits up to 10 seconds on its task before continuing.
        /// </summary>
        private TaskCompletionSource<bool> _processingNewMovement;
        private Task _reconnectLoopTask;
        /// <summary>
        /// Interlocked flag, 1 while a reconnect attempt loop runs and 0 otherwise; only the caller
        /// that flips it from 0 to 1 starts a loop, and the loop's finally block puts it back to 0.
        /// </summary>
        private int _reconnectAttemptLoopActive;
        /// <summary>
        /// Starts unset and is set by every UpdateDriverStatus call and every over-limit reading;
        /// the stop-delay task resets it, waits on it, and treats a set during the wait as activity
        /// that cancels the automatic switch to OnDuty.
        /// </summary>
        private readonly ManualResetEvent _statusOrMovementChanged = new ManualResetEvent(false);

        private readonly IVehicleContextService _vehicleContextService;
        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private readonly IPopUpService _popUpService;
        #endregion

        #region Properties
        /// <summary>
        /// Assigned either from the driver log by RefreshCurrentStatus, which raises no event, or
        /// by UpdateDriverStatus, which does.
        /// </summary>
        public HosOperatorDutyStatus CurrentOperatorStatus { get; private set; }
        public DateTimeOffset DutyStatusUpdateTimeUtc { get; private set; }
        /// <summary>
        /// Null when the last exemption entry is absent or has code 0; any value stops over-limit
        /// readings from switching the status to Driving.
        /// </summary>
        public HosDutyExemption? CurrentDutyExemption { get; private set; }
        public bool IsMoving => _vehicleIsMoving;
        
        /// <summary>
        /// Manual overide is allowed unless the vehicle is moving or has been recently
        /// Starts as true but changes as vehicle is moving/stopped.
        /// Intention is to allow operator to override status to whatever they want
        /// ... as long as we know the vehicle is in a stopped state.
        /// </summary>
        public bool UserCanOverrideStatus { get; private set; } = true;

        /// <summary>
        /// Strict upper bound: a reading of exactly 5 keeps override allowed and does not start
        /// Driving, while 5.1 starts Driving and blocks override.
        /// </summary>
        public double AutoDrivingSpeedLimit_MPH { get; set; } = 5;
        /// <summary>
        /// How long a vehicle must stay stopped, with no status change or over-limit reading,
        /// before Driving becomes OnDuty.
        /// </summary>
        public TimeSpan AutoStopDelay { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Sleep between passes of the monitor poll in ReconnectLoop.
        /// </summary>
        public TimeSpan ReconnectRetryDelay { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Measured from the start of a reconnect attempt loop; once it is reached the loop ends
        /// and, unless the operator is Driving, a pop-up offers an asset search.
        /// </summary>
        public TimeSpan MaxReconnectionTime { get; set; } = TimeSpan.FromHours(3);

        /// <summary>
        /// Key = minutes of disconnection
        /// Value = interval in milliseconds
        /// e.g. Reconnect attempt every 30 seconds up to 30 minutes of disconnection
        /// </summary>
        public Dictionary<int, int> BluetoothDisconnectMinuesToIntervalMilliseconds { get; set; } = new Dictionary<int, int>
        {
            {30, 30000 },  // Reconnect attempt every 30 seconds up to 30 minutes of disconnection
            {60, 60000 },  // Reconnect attempt every minute up to 60 minutes of disconnection
            {120, 120000 },  // Reconnect attempt every 2 minutes up to 120 minutes of disconnection
            {180, 180000 },  // Reconnect attempt every 3 minutes up to 180 minutes of disconnection
        };
        #endregion

        #region Events
        /// <summary>
        /// Raised synchronously inside UpdateDriverStatus, only when the status actually changes,
        /// on whatever thread made the change, including the stop-delay task.
        /// </summary>
        public event EventHandler<IOperatorDutyStatusEvent> StatusChanged;
        /// <summary>
        /// Raised when the operator picks the search button of the pop-up shown after
        /// MaxReconnectionTime.
        /// </summary>
        public event Action RequestAssetSearch;
        #endregion

        #region CTOR
        /// <summary>
        /// Only stores dependencies; nothing is subscribed or started until StartMonitoring.
        /// </summary>
        public DutyStatusMonitoringService(IVehicleContextService vehicleContextService,
                                            IDriverContextService driverContextService,
                                            ICommandQueryRunner commandQueryRunner,
                                            ILocalNotificationService localNotificationService,
                                            IDalsafenEnvironmentManager dalsafenEnvironmentManager,
                                            IPopUpService popUpService)
        {
            _vehicleContextService = vehicleContextService;
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
            _localNotificationService = localNotificationService;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _popUpService = popUpService;
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Refused while the last engine reading was over the driving limit. An accepted call
        /// records the status as entered by the operator; asking for the current status again
        /// returns true but raises no event.
        /// </summary>
        public bool TrySetOperatorStatus(HosOperatorDutyStatus status)
        {
            if (UserCanOverrideStatus)
            {
                UpdateDriverStatus(status, false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Order matters: the log service is stored before any handler that refreshes status can
        /// fire, and listeners are attached before the current vehicle is bound so later changes
        /// are not missed.
        /// </summary>
        public void StartMonitoring(IDriverLogService driverLogService)
        {
            _driverLogService = driverLogService;
            _driverContextService.CurrentDriverChanged += DriverContextService_CurrentDriverChanged;
            _vehicleContextService.CurrentVehicleChanged += VehicleContextService_CurrentVehicleChanged;
            // A connect report rebinds the context's current vehicle, which re-attaches its
            // connection listeners, allows override again and drops Driving to OnDuty.
            _vehicleContextService.VehicleConnected += () => UpdateConnectedVehicle(_vehicleContextService.CurrentVehicle);

            UpdateConnectedVehicle(_vehicleContextService.CurrentVehicle);

            // ReconnectLoop is async void, so the stored task completes at the loop's first await
            // while the loop itself keeps running with no exit.
            _reconnectLoopTask = Task.Factory.StartNew(ReconnectLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Rebuilds state from the whole log: entries are sorted by occurrence time, and the last
        /// duty status change and the last exemption change win. No entry or code 0 gives OffDuty
        /// and no exemption, and a null log gives both. The status time falls back to now when
        /// there is no duty entry, and neither StatusChanged nor the stop signal is touched.
        /// </summary>
        public async Task RefreshCurrentStatus()
        {
            var lastKnownStatus = HosOperatorDutyStatus.OffDuty;
            ILocalDriverLogEntry lastDutyStatusEntry = null;
            var logEntries = await _driverLogService.GetDriverLogEntries(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);
            // OrderBy is stable, so entries with equal times keep log order and the later-listed
            // one is taken as last.
            var orderedEntries = logEntries?.OrderBy(entry => entry.EventOccurredOn);
            lastDutyStatusEntry = orderedEntries?.LastOrDefault(entry => entry.EventType == HosEventType.OperatorDutyStatusChange);
            if (lastDutyStatusEntry != null && lastDutyStatusEntry.EventCode != 0)
            {
                // The numeric event code is cast straight to the status enum, so log codes must
                // match its values.
                lastKnownStatus = (HosOperatorDutyStatus)lastDutyStatusEntry.EventCode;
            }

            CurrentOperatorStatus = lastKnownStatus;
            DutyStatusUpdateTimeUtc = lastDutyStatusEntry?.EventOccurredOn ?? DateTimeOffset.UtcNow;
            var lastExemptionEntry = orderedEntries?.LastOrDefault(entry => entry.EventType == HosEventType.DutyExemptionChange);
            if (lastExemptionEntry == null || lastExemptionEntry?.EventCode == 0)
            {
                CurrentDutyExemption = null;
            }
            else
            {
                CurrentDutyExemption = (HosDutyExemption?)lastExemptionEntry?.EventCode;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Single path for status changes, manual and automatic. An actual change logs, stamps
        /// DutyStatusUpdateTimeUtc, builds an event with operator 0 when no driver is set and the
        /// origin taken from automaticallyRecorded, then raises StatusChanged.
        /// </summary>
        private void UpdateDriverStatus(HosOperatorDutyStatus status, bool automaticallyRecorded)
        {
            if (CurrentOperatorStatus != status)
            {
                LogInfo("Updating driver duty status to: " + status.ToString());
                CurrentOperatorStatus = status;
                DutyStatusUpdateTimeUtc = DateTimeOffset.UtcNow;
                var newEvent = new DomainDriverDutyStatusEvent
                {
                    EventType = HosEventType.OperatorDutyStatusChange,
                    OperatorId = _driverContextService?.CurrentDriver?.Id ?? 0,
                    Status = status,
                    EventOccurredOn = DutyStatusUpdateTimeUtc,
                    RecordOrigin = automaticallyRecorded ? HosRecordOrigin.AutomaticallyRecorded : HosRecordOrigin.EnteredByOperator
                };
                StatusChanged?.Invoke(this, newEvent);
            }
            else
            {
                Log.Verbose($"{nameof(DutyStatusMonitoringService)} | Duty status is already {status} - no change");
            }
            // Set even when nothing changed, so any pending stop-delay wait ends and skips its own
            // switch to OnDuty.
            _statusOrMovementChanged.Set();
        }

        /// <summary>
        /// Detaches from the old vehicle and hides its lost-connection notification, allows
        /// override, moves Driving to OnDuty, then attaches to the new vehicle. A null or
        /// non-connectable vehicle leaves nothing bound, so later engine readings are ignored.
        /// </summary>
        private void UpdateConnectedVehicle(IMotorCarrierVehicle vehicle)
        {
            if (_connectedVehicle != null)
            {
                _connectedVehicle.Disconnected -= CurrentVehicle_Disconnected;
                _connectedVehicle.ConnectionStatusChanged -= CurrentVehicle_ConnectionStatusChanged;
                Log.Verbose($"DutyStatusMonitoringService - UpdateConnectedVehicle() Removed connection state listeners for {_connectedVehicle?.Name} [{_connectedVehicle?.Id}]");

                // Only hides the notification if it was raised for this outgoing vehicle.
                ClearNotification(_connectedVehicle);

                var monitor = _connectedVehicle?.Monitor;
                if (monitor != null)
                {
                    Log.Info($"IS-33953 DutyStatusMonitoringService - UpdateConnectedVehicle() Skipped removing listeners from {_connectedVehicle?.Name} [{_connectedVehicle?.Id}] monitor [{_connectedVehicle.Monitor.InstanceId}]");

                }
            }
            UserCanOverrideStatus = true; //Can always override when changing vehicles because we don't know machine state (or vehicle values)
            // Runs before _connectedVehicle is replaced, so the switch event is raised while the
            // old vehicle is still bound.
            if (CurrentOperatorStatus == HosOperatorDutyStatus.Driving)
            {
                Log.Info("Operator was in Driving status while changing vehicles, switching to On Duty");
                UpdateDriverStatus(HosOperatorDutyStatus.OnDuty, true);
            }
            _connectedVehicle = vehicle as IConnectedMotorCarrierVehicle;
            if (_connectedVehicle != null)
            {
                _connectedVehicle.Disconnected += CurrentVehicle_Disconnected;
                _connectedVehicle.ConnectionStatusChanged += CurrentVehicle_ConnectionStatusChanged;
                Log.Verbose($"DutyStatusMonitoringService - UpdateConnectedVehicle() Added connection state listeners for {_connectedVehicle?.Name} [{_connectedVehicle?.Id}]");
            }
        }

        /// <summary>
        /// At most one is shown at a time; its Key holds the vehicle it was raised for, which
        /// ClearNotification compares by Id.
        /// </summary>
        internal ILocalNotification LostAssetConnectionNotification { get; set; }
        /// <summary>
        /// Latest reconnect task; its action calls an async void method, so the task completes at
        /// that method's first await, not when reconnection ends.
        /// </summary>
        internal Task RetryConnectionTask { get; set; }

        /// <summary>
        /// Hides the notification only when its Key is a vehicle whose Id equals the given
        /// vehicle's; a notification for another vehicle stays up.
        /// </summary>
        private void ClearNotification(IMotorCarrierVehicle vehicle)
        {
            if (LostAssetConnectionNotification != null)
            {
                var lostAssetConnectionVehicle = LostAssetConnectionNotification?.Key as IMotorCarrierVehicle;
                if (lostAssetConnectionVehicle != null && lostAssetConnectionVehicle?.Id == vehicle?.Id)
                {
                    _localNotificationService.HideNotification(LostAssetConnectionNotification);
                    LostAssetConnectionNotification = null;
                }
            }
        }

        /// <summary>
        /// A connect report hides that asset's notification; a disconnect report may show a
        /// notification and starts the reconnect loop.
        /// </summary>
        private void CurrentVehicle_ConnectionStatusChanged(object sender, bool isConnected)
        {
            var connectedAsset = sender as IConnectedMotorCarrierVehicle;
            if (connectedAsset == null) Log.Warning($"IS-33953 {nameof(DutyStatusMonitoringService)}.{nameof(CurrentVehicle_ConnectionStatusChanged)} invoked with non-connectable asset {(sender as IMotorCarrierAsset)?.Name}");

            if (isConnected && connectedAsset != null)
            {
                ClearNotification(connectedAsset);
            }
            else if (!isConnected && LostAssetConnectionNotification == null && CurrentOperatorStatus != HosOperatorDutyStatus.Driving && !_dalsafenEnvironmentManager.AppIsInForeground)
            {
                // A notification appears only when none is showing, the operator is not Driving
                // and the app is in the background; it is keyed to the context's current vehicle
                // rather than to the sender.
                LostAssetConnectionNotification = _localNotificationService.ShowNotification(Strings.Notification_LostConnection_Header, string.Format(Strings.Notification_LostConnection_BodyFormat, _vehicleContextService.CurrentVehicle?.Name));
                if (LostAssetConnectionNotification != null)
                    LostAssetConnectionNotification.Key = _vehicleContextService.CurrentVehicle; //need to use this to verify the notification still maps to the current asset
                else
                    Log.Warning($"{nameof(DutyStatusMonitoringService)} | Could not generate notification about lost connection, as user denied permission");
            }
            // A disconnect report from a connectable asset starts a reconnect loop unless one is
            // already running. This does not depend on whether a notification was shown.
            if (!isConnected && connectedAsset != null && Interlocked.CompareExchange(ref _reconnectAttemptLoopActive, 1, 0) == 0)
            {
                // CompareExchange returned 0 here, so this caller owns the flag until the loop's
                // finally block clears it.
                Log.Verbose($"IS-33953 DutyStatusMonitoringService | Starting reconnect loop task for " +
                    $"{connectedAsset?.Name} [{connectedAsset?.Id}] ");
                // Built and started on the thread pool so the event handler returns without
                // waiting for any reconnect attempt.
                RetryConnectionTask = new Task(() => StartReconnectAttemptLoopAsync(connectedAsset));
                RetryConnectionTask.Start();
            }
            else Log.Verbose("IS-33953 DutyStatusMonitoringService | Not starting reconnect loop for " +
                $"{connectedAsset?.Name} [{connectedAsset?.Id}] " +
                $"because {(isConnected ? "is connected" : "not connected")}, and connectedAsset is {connectedAsset}");

        }

        /// <summary>
        /// async void handler: reloads status and exemption from the log for the new driver, then
        /// completes the reconnect wait so a running loop wakes and sees a driver different from
        /// the one it started with.
        /// </summary>
        private async void DriverContextService_CurrentDriverChanged(object sender, IDriver e)
        {
            await RefreshCurrentStatus();
            _vehicleOrDriverChanged?.TrySetResult(true);
        }

        /// <summary>
        /// Clears the moving flag because the new vehicle's motion is unknown, rebinds listeners,
        /// then wakes a waiting reconnect loop, whose condition now sees a different vehicle and
        /// exits.
        /// </summary>
        private void VehicleContextService_CurrentVehicleChanged(object sender, IMotorCarrierVehicle newVehicle)
        {
            _vehicleIsMoving = false;
            UpdateConnectedVehicle(newVehicle);
            _vehicleOrDriverChanged?.TrySetResult(true);
        }

        /// <summary>
        /// Drives the automatic Driving status from speed. Above the limit the status becomes
        /// Driving unless it already is or an exemption is set, and override is blocked; at or
        /// below it override is allowed. A drop from a moving reading to exactly 0 schedules the
        /// stop-delay task. With defaults, readings of 20 then 0 MPH make the task wait 5 minutes,
        /// and if no over-limit reading or status update arrives and the vehicle is unchanged, the
        /// status becomes OnDuty.
        /// </summary>
        public async Task ProcessNewEngineReadingAsync(IAsset source, IEngineControlModuleReading newReading)
        {
            try
            {
                var sourceVehicle = source as IMotorCarrierVehicle;
                var assetDescription = $"{_connectedVehicle?.Name} [{_connectedVehicle?.Id}]";
                // A null or non-vehicle source, or any source while no connectable vehicle is
                // bound, fails this check.
                if (sourceVehicle == null || sourceVehicle?.Id != _connectedVehicle?.Id)
                {
                    Log.Info($"DutyStatusMonitoringService | Unexpected Asset {sourceVehicle?.Name} [{sourceVehicle?.Id}] " +
                        $"reports moving {newReading?.Speed} MPH - ignoring");
                    return;
                }
                Log.Verbose($"DutyStatusMonitoringService | Expected Asset {assetDescription} " +
                        $"reports moving {newReading?.Speed} MPH");

                var vehicleWasMoving = _vehicleIsMoving;
                // Any speed above zero counts as moving, so 3 MPH sets this flag without reaching
                // the driving limit; a later 0 reading then still schedules the stop task.
                _vehicleIsMoving = newReading.Speed > 0;
                if (vehicleWasMoving != _vehicleIsMoving)
                {
                    Log.Info($"DutyStatusMonitoringService | Got updated ECM reading - {assetDescription}");
                }

                if (newReading.Speed > AutoDrivingSpeedLimit_MPH)
                {
                    if (_processingNewMovement == null)
                    {
                        _processingNewMovement = new TaskCompletionSource<bool>();
                    }
                    else
                    {
                        //Wait for current processing to complete            
                        await Task.WhenAny(Task.Delay(10000), _processingNewMovement.Task);
                    }
                    if (CurrentOperatorStatus != HosOperatorDutyStatus.Driving)
                    {
                        if (!CurrentDutyExemption.HasValue)
                        {

                            Log.Info($"DutyStatusMonitoringService | Asset {assetDescription} reports moving {newReading.Speed} MPH, starting driving status");
                            UpdateDriverStatus(HosOperatorDutyStatus.Driving, true);
                        }
                    }

                    // Blocked even under an exemption, because override depends only on speed.
                    UserCanOverrideStatus = false;
                    _processingNewMovement?.TrySetResult(true);
                    // Cleared so the next over-limit reading creates its own source instead of
                    // waiting.
                    _processingNewMovement = null;
                    if (!vehicleWasMoving)
                    {
                        Log.Verbose("DutyStatusMonitoringService | Vehicle was stopped, but started moving again");
                    }
                    // Cancels any pending stop-delay wait, since the vehicle is moving again.
                    _statusOrMovementChanged.Set();
                }
                else
                {
                    UserCanOverrideStatus = true;
                }

                // Only an exact 0 after a moving reading counts as a stop, and only when no stop
                // task is already pending.
                if (vehicleWasMoving && newReading.Speed == 0 && _autoChangeStatusWhenVehicleStoppedTask == null)
                {
                    _autoChangeStatusWhenVehicleStoppedTask = Task.Factory.StartNew(() =>
                    {
                        // Reset at task start, so signals raised before the task began do not
                        // count; only those during the wait cancel the switch.
                        _statusOrMovementChanged.Reset();
                        var changeTimeUtc = DateTimeOffset.UtcNow;
                        var originalVehicle = _vehicleContextService.CurrentVehicle;

                        //Wait the configured period of time and then check if still stopped before setting to idle
                        var gotNewMessage = _statusOrMovementChanged.WaitOne(AutoStopDelay); //returns true if something else set the signal
                        // The switch needs a full wait with no signal, the status still Driving,
                        // and the context vehicle unchanged since the task started.
                        if (!gotNewMessage && CurrentOperatorStatus == HosOperatorDutyStatus.Driving && originalVehicle?.Id == _vehicleContextService.CurrentVehicle?.Id && CurrentOperatorStatus == HosOperatorDutyStatus.Driving)
                        {
                            LogInfo($"Asset {_connectedVehicle?.Name} stopped moving at {changeTimeUtc} and hasn't moved since. Switching to On Duty");
                            UpdateDriverStatus(HosOperatorDutyStatus.OnDuty, true);
                        }
                        // Cleared so the next stop can schedule a new task.
                        _autoChangeStatusWhenVehicleStoppedTask = null;
                    }, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the returned task completes normally.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Unlike engine readings, a source that is not a vehicle is accepted here. Ignition off
        /// clears the moving flag and moves Driving to OnDuty; ignition on changes nothing. Runs
        /// synchronously and returns a completed task.
        /// </summary>
        public Task ProcessNewIgnitionReadingAsync(IAsset source, IIgnitionStateChangeMessage reading)
        {
            var sourceVehicle = source as IMotorCarrierVehicle;
            if (sourceVehicle != null && sourceVehicle?.Id != _connectedVehicle?.Id)
            {
                Log.Info($"Ignored ignition event from unexpected asset: {sourceVehicle?.Name} [{sourceVehicle?.Id}]");
                return Task.CompletedTask;
            }
            if (!reading.IgnitionOn)
            {
                _vehicleIsMoving = false;
                if (CurrentOperatorStatus == HosOperatorDutyStatus.Driving)
                {
                    LogInfo("Asset " + _connectedVehicle?.Name + " reports ignition off while DRIVING - auto switching to ON DUTY");
                    UpdateDriverStatus(HosOperatorDutyStatus.OnDuty, true);
                }
                else
                {
                    LogInfo($"Asset {_connectedVehicle?.Name} reports ignition off while {CurrentOperatorStatus} - NOT auto switching to DRIVING");
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Minutes since the connection was lost are truncated and made positive, then the first
        /// key above them selects the interval. With defaults, 45.7 minutes gives 45 and key 60, so
        /// 60 seconds; exactly 30 minutes is not above 30, so also 60 seconds; 200 minutes matches
        /// no key, FirstOrDefault yields 0, and the fallback returns 200 seconds.
        /// </summary>
        public TimeSpan GetReconnectInterval(DateTimeOffset lostConnectionTime)
        {
            int disconnectedMinutes = Math.Abs((int)(DateTimeOffset.Now - lostConnectionTime).TotalMinutes);
            int thresholdMinutes =
                    BluetoothDisconnectMinuesToIntervalMilliseconds.
                            Keys.
                            FirstOrDefault(key => key > disconnectedMinutes);
            if (thresholdMinutes != default(int))
            {
                return TimeSpan.FromMilliseconds(BluetoothDisconnectMinuesToIntervalMilliseconds[thresholdMinutes]);
            }
            else
            {
                return TimeSpan.FromSeconds(disconnectedMinutes);
            }
        }

        /// <summary>
        /// Only moves Driving to OnDuty; the reconnect loop is started from the connection status
        /// handler, not here.
        /// </summary>
        private void CurrentVehicle_Disconnected(object sender, EventArgs e)
        {
            if (CurrentOperatorStatus == HosOperatorDutyStatus.Driving)
            {
                LogInfo("IS-33953 Lost connection to asset " + _connectedVehicle?.Name + " - auto switching to ON DUTY from DRIVING");
                UpdateDriverStatus(HosOperatorDutyStatus.OnDuty, true);
            }
            else LogInfo($"IS-33953 Lost connection to asset {_connectedVehicle?.Name} - " +
                $"current status is {CurrentOperatorStatus} so NOT switching to DRIVING");
        }

        /// <summary>
        /// Prefixes the class name so these entries match the other log lines written here.
        /// </summary>
        private void LogInfo(string message)
        {
            Log.Info(nameof(DutyStatusMonitoringService) + " | " + message);
        }

        /// <summary>
        /// async void, started through RetryConnectionTask. Runs while the driver and context
        /// vehicle are the ones seen at start and the asset stays disconnected. Each pass checks
        /// the time limit, calls TryReconnect and, if still disconnected, blocks for the interval
        /// or until a change. With defaults, attempts come about every 30 seconds for the first 30
        /// minutes, then every 60, 120 and 180 seconds, until 3 hours end the loop with the pop-up.
        /// The finally block frees the flag even after an error.
        /// </summary>
        private async void StartReconnectAttemptLoopAsync(IConnectedMotorCarrierVehicle asset)
        {
            try
            {
                var originalDriver = _driverContextService.CurrentDriver;
                // Replaced for each loop so a completion from an earlier change does not cut this
                // loop's waits short.
                _vehicleOrDriverChanged = new TaskCompletionSource<bool>();
                var loopStarted = DateTimeOffset.Now;
                Log.Verbose($"IS-33953 DutyStatusMonitoringService - Starting reconnect for asset {asset?.Name} [{asset?.Id}]");
                //while still in the middle of a lost connection (which can happen after starting a monitor e.g. after changing asset types),
                //then don't catch whatever else we set the connected state to (only works for a loop, not a do/while)
                while (_driverContextService.CurrentDriver?.Id == originalDriver?.Id && _vehicleContextService?.CurrentVehicle?.Id == asset.Id && !asset.IsConnected)
                {
                    // Checked before each attempt, so the limit is noticed on the first pass after
                    // the time runs out, up to one interval late.
                    if (DateTime.Now >= loopStarted + MaxReconnectionTime)
                    {
                        if (CurrentOperatorStatus != HosOperatorDutyStatus.Driving)
                        {
                            // DisplayAlert returns true for the search button, which raises
                            // RequestAssetSearch; either answer ends the loop.
                            if (await _popUpService.DisplayAlert(String.Format(Strings.DutyStatusMonitor_PopUp_ReconnectFailed_Title, asset.Name),
                                String.Format(Strings.DutyStatusMonitor_PopUp_ReconnectFailed_Message, asset.Name),
                                Strings.DutyStatusMonitor_PopUp_ReconnectFailed_SearchButton,
                                Strings.DutyStatusMonitor_PopUp_ReconnectFailed_CancelButton))
                            {
                                RequestAssetSearch?.Invoke();
                            }
                        }
                        else
                            Log.Info("IS-33953 Operator was in Driving status when BT reconnect time limit was reached. Skipped showing pop up message.");
                        break;
                    }
                    Log.Verbose($"IS-33953 {nameof(DutyStatusMonitoringService)} " +
                        $"reconnect loop about to call reconnect again on {asset.Name} ... trying since {loopStarted}");
                    await asset.TryReconnect();
                    if (_vehicleOrDriverChanged?.Task != null && !asset.IsConnected)
                    {
                        var reconnectDelay = GetReconnectInterval(loopStarted);
                        Log.Verbose($"{nameof(DutyStatusMonitoringService)} " +
                            $"waiting {reconnectDelay} before attempting BT reconnect");
                        // Blocks this thread rather than awaiting; a completed change source makes
                        // it return at once.
                        Task.WaitAny(Task.Delay(reconnectDelay), _vehicleOrDriverChanged.Task);
                    }
                }

                if (asset.IsConnected)
                    Log.Info("IS-33953 Auto reconnected to " + asset.Name);
                else
                    Log.Info("IS-33953 Aborted reconnect loop for " + asset.Name);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _reconnectAttemptLoopActive, 0);
            }
        }

        /// <summary>
        /// Polls the bound vehicle's monitor every ReconnectRetryDelay. A monitor that is connected
        /// but not active is initialized with InitAsync, and changes in its connected or active
        /// state are logged. Errors are logged and the loop carries on, so one failed pass does not
        /// stop polling.
        /// </summary>
        private async void ReconnectLoop()
        {
            var previousMonitorIsConnected = false;
            var previousMonitorIsActive = false;
            while (true)
            {
                try
                {
                    if (_connectedVehicle != null)
                    {
                        string logPreamble = $"{_connectedVehicle?.Name} [{_connectedVehicle?.Id}]";
                        if (_connectedVehicle?.Monitor?.IsConnected == true && _connectedVehicle?.Monitor?.IsActive == false)
                        {
                            Log.Info($"{nameof(DutyStatusMonitoringService)}.{nameof(ReconnectLoop)} | {logPreamble} monitor " +
                                    $"[{_connectedVehicle?.Monitor?.InstanceId}] is connected, but is not active. Attempting to initialize...");
                            // The result is only logged; a monitor still inactive is tried again
                            // on the next pass.
                            var initedOK = await _connectedVehicle?.Monitor?.InitAsync(2000);
                            Log.Info($"{nameof(DutyStatusMonitoringService)}.{nameof(ReconnectLoop)} | {logPreamble} monitor [{ _connectedVehicle?.Monitor?.InstanceId}] initializedOK: {initedOK}");
                        }

                        if (previousMonitorIsConnected != _connectedVehicle?.Monitor?.IsConnected
                            || previousMonitorIsActive != _connectedVehicle?.Monitor?.IsActive)
                        {
                            Log.Info($"{nameof(DutyStatusMonitoringService)}.{nameof(ReconnectLoop)} | {logPreamble} monitor " +
                                $"[{ _connectedVehicle?.Monitor?.InstanceId}] "
                                + $"Is Connected: {_connectedVehicle?.Monitor?.IsConnected}, "
                                + $"Is Active: {_connectedVehicle?.Monitor?.IsActive}");
                        }
                    }

                    // A null vehicle or monitor is recorded as false, so a monitor that later
                    // reports connected is logged as a change.
                    previousMonitorIsConnected = _connectedVehicle?.Monitor?.IsConnected ?? false;
                    previousMonitorIsActive = _connectedVehicle?.Monitor?.IsActive ?? false;

                    await Task.Delay(ReconnectRetryDelay);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
        #endregion
    }
}
