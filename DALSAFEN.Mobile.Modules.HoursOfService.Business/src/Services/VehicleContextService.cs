using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class VehicleContextService : IVehicleContextService
    {
        #region Fields and Properties

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDriverContextService _driverContext;
        private readonly IPopUpService _popUpService;

        private IMotorCarrierVehicle _currentVehicle;
        public IMotorCarrierVehicle CurrentVehicle => _currentVehicle;

        private IMotorCarrierAsset _currentTrailer;
        public IMotorCarrierAsset CurrentTrailer => _currentTrailer;

        /// <summary>
        /// A vehicle counts as manually selected when it has no monitor, which includes a null
        /// current vehicle.
        /// </summary>
        public bool CurrentVehicleWasManuallySelected =>
            (CurrentVehicle as IConnectedMotorCarrierVehicle)?.Monitor == null;

        internal Task AutoConnectionTask { get; set; }
        internal DateTimeOffset? AutoConnectStarted { get; set; }
        internal TimeSpan AutoConnectionMaxTime { get; set; } = TimeSpan.FromHours(1);
        internal TimeSpan AutoConnectionInterval { get; set; } = TimeSpan.FromMinutes(1);

        public event Action<IMotorCarrierVehicle, IMotorCarrierAsset> CurrentVehicleOrTrailerChanged;
        public event Action<IMotorCarrierVehicle, IMotorCarrierVehicle> CurrentVehicleChanged;
        public event Action<IMotorCarrierAsset, IMotorCarrierAsset> CurrentTrailerChanged;
        public event Action RequestAssetSearch;

        public event Action VehicleConnected;

        #endregion
        
        #region Instance Methods

        public VehicleContextService(ISecurityContextAccessor securityContextAccessor, IDriverContextService driverContext, IPopUpService popUpService)
        {
            _securityContextAccessor = securityContextAccessor;
            _securityContextAccessor.ActiveSessionChanged += ActiveSessionChanged;

            _driverContext = driverContext;

            _popUpService = popUpService;
        }

        /// <summary>
        /// Only set the trailer, leave the previous vehicle unchanged.
        /// </summary>
        /// <param name="trailer">new trailer name to set</param>
        /// <returns></returns>
        public Task SetCurrentTrailerAsync(string trailer)
        {
            return SetCurrentVehicleAndTrailerAsync(CurrentVehicle, trailer);
        }

        /// <summary>
        /// Only set the trailer, leave the previous vehicle unchanged.
        /// </summary>
        /// <param name="trailer">new trailer to set</param>
        /// <returns></returns>
        public Task SetCurrentTrailerAsync(IMotorCarrierAsset trailer)
        {
            return SetCurrentVehicleAndTrailerAsync(CurrentVehicle, trailer);
        }

        /// <summary>
        /// Only set the vehicle, leave the previous trailer unchanged.
        /// </summary>
        /// <param name="vehicle">The selected Vehicle, or null to disconnect from the previous vehicle.</param>
        /// <returns>Task</returns>
        public Task SetCurrentVehicleAsync(IMotorCarrierVehicle vehicle)
        {
            // Keep the last known trailer in case the vehicle reconnects and asks for that last known trailer.
            return SetCurrentVehicleAndTrailerAsync(vehicle, CurrentTrailer);
        }

        /// <summary>
        /// Convenience method for API parity. Prefer to use <see cref="SetCurrentVehicleAndTrailerAsync(IMotorCarrierVehicle,IMotorCarrierAsset)"/>.
        /// </summary>
        /// <param name="vehicle">The selected Vehicle, or null to disconnect from the previous vehicle.</param>
        /// <param name="trailer">Name of the new trailer (not an asset -- just a name. no standard way to convert names to assets right now)</param>
        /// <returns>Task</returns>
        public Task SetCurrentVehicleAndTrailerAsync(IMotorCarrierVehicle vehicle, string trailer)
        {
            // Wraps the name in a new asset, so the trailer compares by Name (and default Id)
            // rather than by an existing asset.
            return SetCurrentVehicleAndTrailerAsync(vehicle, new DomainMotorCarrierAsset { Name = trailer });
        }

        /// <summary>
        /// Set the vehicle and trailer assets to the ones given.
        /// For connected vehicles, checks to make sure it was successful and falls back if not. 
        /// </summary>
        /// <param name="vehicle">The selected Vehicle, or null to disconnect from the previous vehicle.</param>
        /// <param name="trailer">The selected trailer, or null to clear the previous trailer.</param>
        /// <returns>Task</returns>
        public async Task SetCurrentVehicleAndTrailerAsync(IMotorCarrierVehicle vehicle, IMotorCarrierAsset trailer)
        {
            // Vehicles are compared by Id only, so a connected and an unconnected instance of the
            // same vehicle count as unchanged.
            var vehicleChanged = CurrentVehicle?.Id != vehicle?.Id;
            // Trailers also compare by Name, since name-only trailers built from a string can
            // share the same default Id.
            var trailerChanged = CurrentTrailer?.Id != trailer?.Id || CurrentTrailer?.Name != trailer?.Name;

            var btVehicle = _currentVehicle as IConnectedMotorCarrierVehicle;
            var oldVehicle = _currentVehicle;
            var oldTrailer = _currentTrailer;

            // Set the new vehicle now so any methods that care about the current vehicle will get the new one.
            _currentVehicle = vehicle;
            _currentTrailer = trailer;

            // When the same vehicle is set again while it is connected, keep the connected instance.
            if (!vehicleChanged)
            {
                // Setting the same vehicle while it holds a live monitor keeps the connected
                // instance; an unconnected copy would otherwise drop the link.
                if (btVehicle?.Monitor != null)
                {
                    // Revert - keep the connected vehicle.
                    _currentVehicle = oldVehicle;
                }
            }

            // fire events for the vehicle or trailer changing;
            Log.Info($"VehicleContextService - Updating current vehicle: {vehicle?.Name ?? "None"} [{vehicle?.Id ?? 0}] Serial number [{vehicle?.SerialNumber ?? "null"}] | Trailer: {trailer?.Name ?? "None"}");
            if (vehicleChanged || trailerChanged)
            {
                // This event receives the requested vehicle, not CurrentVehicle, which may have
                // been reverted to the connected instance above.
                CurrentVehicleOrTrailerChanged?.Invoke(vehicle, trailer);
            }

            // fire events for the vehicle only;
            if (vehicleChanged)
            {
                CurrentVehicleChanged?.Invoke(oldVehicle, CurrentVehicle);

                var oldBtVehicle = oldVehicle as IConnectedMotorCarrierVehicle;

                if (oldBtVehicle != null)
                {
                    Log.Info("Manually disconnecting from " + oldBtVehicle?.Name);
                    // Disconnects the old connected vehicle only when the Id actually changed,
                    // passing 2000 to ManualDisconnect.
                    oldBtVehicle?.ManualDisconnect(2000);
                }
            }

            // fire events for the trailer only;
            if (trailerChanged)
            {
                CurrentTrailerChanged?.Invoke(oldTrailer, CurrentTrailer);
            }

            // Same Id, going from an unconnected to a connected instance: this is a fresh
            // connection of the already-chosen vehicle.
            if (oldVehicle != null && _currentVehicle != null && oldVehicle.Id == _currentVehicle.Id && !(oldVehicle is IConnectedMotorCarrierVehicle) &&
                _currentVehicle is IConnectedMotorCarrierVehicle)
            {
                VehicleConnected?.Invoke();
            }

            // Do disconnect first to prevent "connected" notifications from being shown before notifications for the new vehicle.
            if (btVehicle?.Monitor != null && vehicleChanged)
            {
                Log.Info($"VehicleContextService - no longer connected to {btVehicle?.Name} [{btVehicle?.Id}] removing data listeners");
                // The monitor of the replaced vehicle is disposed only when the vehicle changed;
                // otherwise it is still in use by the kept instance.
                btVehicle?.Monitor?.Dispose();
            }

            var currentVehicle = CurrentVehicle;
            if (currentVehicle is IConnectedMotorCarrierVehicle btVehicle2 && btVehicle2.Monitor != null)
            {
                // This method could be run a while after the initial connection.
                //  The vehicle may have been disconnected externally
                //  or turned off so it missed the disconnect event.
                // So be extra careful about avoiding crashes from null pointers.
                try
                {
                    // InitAsync is given 2000; a false result falls back to one reconnect attempt.
                    var connected = await btVehicle2.Monitor.InitAsync(2000);
                    if (!connected)
                    {
                        Log.Warning($"VehicleContextService - could not initialize data connection to {btVehicle2.Name} [{btVehicle2.Id}] - attempting to reconnect");
                        await btVehicle2.TryReconnect();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        public Task ClearAndDisconnectVehicleAndTrailerAsync()
        {
            // Cast picks the asset overload; a bare null would be ambiguous with the string
            // overload.
            return SetCurrentVehicleAndTrailerAsync(null, (IMotorCarrierAsset)null);
        }

        private IDutyStatusMonitoringService _dutyStatusMonitoringService;
        public void SetDutyStatusMonitoringService(IDutyStatusMonitoringService monitor)
        {
            _dutyStatusMonitoringService = monitor;
        }

        public async Task StartAutoConnectionLoopAsync(IVehicleScanner vehicleScanner)
        {
            // Whenever a vehicle is discovered, connect to it if it is the current vehicle.

            // handle any vehicle found
            vehicleScanner.VehicleDiscovered += async (discoveredVehicle) =>
            {
                // Only try to connect when the discovered vehicle is the current (not yet connected) vehicle.
                if (discoveredVehicle?.Id == CurrentVehicle?.Id && ShouldRunAutoConnect())
                {
                    // Try to reconnect
                    var found = await vehicleScanner.ConnectToVehicle(discoveredVehicle);
                    if (found)
                    {
                        await SetCurrentVehicleAsync(vehicleScanner.ConnectedVehicle);

                        // If user disconnected while we are updating the current vehicle, it's too late to cancel.
                        if (CurrentVehicle == vehicleScanner.ConnectedVehicle)
                        {
                            Log.Info($"VehicleContextService | Automatically connected to {CurrentVehicle?.Name} in the background");

                            // Clearing the start time stops the timeout alert from firing for a
                            // vehicle that did connect.
                            AutoConnectStarted = null; // Clear auto connect timer since we connected.
                            // A null monitoring service counts as not driving, so the alert is
                            // shown.
                            if (_dutyStatusMonitoringService?.CurrentOperatorStatus != Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus.Driving)
                            {
                                await _popUpService.DisplayAlert(String.Format(Strings.VehicleContextService_AutoConnected_Title, discoveredVehicle?.Name), String.Format(Strings.VehicleContextService_AutoConnected_Message, discoveredVehicle?.Name), Strings.VehicleContextService_AutoConnected_Button);
                            }
                            else
                            {
                                Log.Info($"VehicleContextService | Operator was driving, so skipped BT connection pop up");
                            }
                        }
                    }

                }
            };

            // Long-running task with an endless loop; awaiting StartNew only awaits the start of
            // the inner async lambda, not the loop itself.
            await Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    if (!ShouldRunAutoConnect())
                    {
                        // Parks the loop until the next CurrentVehicleChanged event, so it does
                        // not spin while there is nothing to search for.
                        var vehicleChanged = new TaskCompletionSource<bool>();
                        void HandleCurrentVehicleChanged(IMotorCarrierVehicle old, IMotorCarrierVehicle newVehicle)
                        {
                            // Unsubscribes before completing so that each wait handles exactly one
                            // change; a second SetResult on the same source would throw.
                            CurrentVehicleChanged -= HandleCurrentVehicleChanged;

                            vehicleChanged.SetResult(true);
                        }

                        CurrentVehicleChanged += HandleCurrentVehicleChanged;

                        await vehicleChanged.Task;

                        // Start it if should run, without checking time limit.
                        if (ShouldRunAutoConnect(bypassTimeout: true))
                        {
                            // Restarts the window on every vehicle change, so each newly chosen
                            // vehicle gets its own full AutoConnectionMaxTime of searching.
                            AutoConnectStarted = DateTimeOffset.Now;
                            Log.Info($"VehicleContextService | Starting to search for {CurrentVehicle?.Name} in the background");
                        }

                    }

                    // If should still run after vehicle change.
                    if (ShouldRunAutoConnect())
                    {
                        Log.Verbose("VehicleContextService | Starting background BT search");
                        await vehicleScanner.ScanForAssets();
                    }
                    
                    // Still should run (if a scan was done)?
                    if (ShouldRunAutoConnect())
                    {
                        // Trigger another scan (if needed) after the timer is done. There should be events for vehicles discovered in there
                        // we need to handle while we wait.
                        await Task.Delay(AutoConnectionInterval);
                    }

                    // True exactly when the one-hour window (AutoConnectionMaxTime) has run out
                    // while the vehicle is still unconnected, so the driver is offered a manual
                    // search.
                    if (!ShouldRunAutoConnect() && ShouldRunAutoConnect(bypassTimeout: true))
                    {
                        // A null AutoConnectStarted means the window was never started or a
                        // connection already cleared it, so no failure alert is shown.
                        if (CurrentVehicle == null || !AutoConnectStarted.HasValue)
                        {
                            // Loops straight back without delay; the next pass sees
                            // ShouldRunAutoConnect false and blocks until the current vehicle
                            // changes again.
                            continue;
                        }

                        if (_dutyStatusMonitoringService?.CurrentOperatorStatus != Shared.HoursOfService.Common.Enums.HosOperatorDutyStatus.Driving)
                        {
                            if (await _popUpService.DisplayAlert(String.Format(Strings.VehicleContextService_BackgroundConnectionFailed_Title, CurrentVehicle.Name),
                                String.Format(Strings.VehicleContextService_BackgroundConnectionFailed_Message, CurrentVehicle.Name),
                                    Strings.VehicleContextService_BackgroundConnectionFailed_SearchButton, Strings.VehicleContextService_BackgroundConnectionFailed_CancelButton))
                            {
                                RequestAssetSearch?.Invoke();
                            }
                        }
                        else
                        {
                            Log.Info($"VehicleContextService | Operator was driving, so skipped BT connect timeout pop up");
                        }

                    }
                }
                // ReSharper disable once FunctionNeverReturns
            }, TaskCreationOptions.LongRunning);
        }

        private bool ShouldRunAutoConnect(bool bypassTimeout = false)
        {
            // Lifted arithmetic on a nullable: when AutoConnectStarted is null the difference is
            // null and the comparison is false, so without a start time only bypassTimeout lets
            // auto-connect run.
            var wasConnectedLongEnough = (DateTimeOffset.Now - AutoConnectStarted) < AutoConnectionMaxTime;

            // Runs only for a chosen vehicle that is not yet a connected instance and has a serial
            // number to scan for; a manually entered vehicle with no serial number never triggers
            // scanning.
            return CurrentVehicle is IConnectedMotorCarrierVehicle == false &&
                CurrentVehicle != null &&
                !String.IsNullOrEmpty(CurrentVehicle.SerialNumber) &&
                (wasConnectedLongEnough || bypassTimeout); // (allow forced start)
        }
               
        private void ActiveSessionChanged(object sender, EventArgs e)
        {
            // Only automatically clear the vehicle and trailer if the driver logs out and there is a session to clear.
            if (!_securityContextAccessor.IsActiveSession() && !_driverContext.IsSwitchingDriverAndCoDriver)
            {
                // Not awaited because event handlers return void; exceptions from the task are not
                // observed here.
                this.ClearAndDisconnectVehicleAndTrailerAsync();
            }
        }

        #endregion
    }
}
