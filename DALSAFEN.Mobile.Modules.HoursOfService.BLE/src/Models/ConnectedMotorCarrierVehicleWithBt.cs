/*
 * Wraps a Bluetooth LE device and its shared adapter as a connected vehicle, tracking connection
 * state and raising events when it changes. Setting Monitor attaches or detaches the adapter's
 * disconnect and connection-lost handlers. Those handlers set IsConnected to false, which raises
 * ConnectionStatusChanged and then Disconnected. TryReconnect first drops any lingering adapter
 * connection, then reconnects by device id. While that runs, DeviceConnectedCallback swaps in the
 * new device and initializes the monitor, disconnecting again if that fails. The adapter must come
 * from the two-argument constructor before Monitor is set, or no handlers are attached.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Linq;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    internal class ConnectedMotorCarrierVehicleWithBt : IConnectedMotorCarrierVehicle
    {
        public IDevice BluetoothDevice { get; set; }

        /// <summary>
        /// Shared adapter that reports events for every device. It stays null with the
        /// parameterless constructor, which disables the handlers and leaves the connect and
        /// disconnect methods without an adapter.
        /// </summary>
        private IAdapter _bleAdapter;

        private IVehicleMonitor _monitor;
        public IVehicleMonitor Monitor
        {
            get => _monitor;
            // A non-null value with an adapter attaches both handlers, and null detaches them.
            // Each non-null assignment adds another subscription; a single null assignment removes
            // one.
            set
            {
                _monitor = value;
                if (value != null && _bleAdapter != null)
                {
                    _bleAdapter.DeviceDisconnected += OnDeviceDisconnected;
                    _bleAdapter.DeviceConnectionLost += OnDeviceConnectionLost;
                    Log.Verbose(
                        $"IS-33953 ConnectedMotorCarrierVehicleWithBt | Adding connection lost and disconnected listeners for {this.Name} [{this.Id}]");
                }
                else if (_bleAdapter != null)
                {
                    _bleAdapter.DeviceDisconnected -= OnDeviceDisconnected;
                    _bleAdapter.DeviceConnectionLost -= OnDeviceConnectionLost;
                    Log.Verbose(
                        $"IS-33953 ConnectedMotorCarrierVehicleWithBt | Removing connection lost and disconnected listeners for {this.Name} [{this.Id}]");
                }
            }
        }

        /// <summary>
        /// Starts true, so the parameterless constructor reports a connected vehicle until a
        /// handler sets it false.
        /// </summary>
        private bool _isConnected = true;

        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                // Captured before the field changes, so a true-to-false transition can be detected
                // after the assignment.
                var previouslyConnected = IsConnected;
                if (_isConnected != value)
                {
                    _isConnected = value;

                    // Each event is raised in its own try, so a throwing subscriber to
                    // ConnectionStatusChanged does not stop Disconnected from firing.
                    try
                    {
                        Log.Verbose($"ConnectedMotorCarrierVehicleWithBt | IsConnected changing to {value} for {this.Name} [{this.Id}]");
                        ConnectionStatusChanged?.Invoke(this, IsConnected);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "ConnectedMotorCarrierVehicleWithBt | While invoking ConnectionStatusChanged event");
                    }
                    // Disconnected fires only on a true-to-false change; reconnecting raises just
                    // ConnectionStatusChanged.
                    if(previouslyConnected && !IsConnected)
                    {
                        try
                        {
                            Log.Verbose($"ConnectedMotorCarrierVehicleWithBt | Raising Disconnected event for for {this.Name} [{this.Id}]");
                            Disconnected?.Invoke(this, new EventArgs());
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "ConnectedMotorCarrierVehicleWithBt | While invoking Disconnected event");
                        }
                    }
                }
            }
        }

        public event EventHandler Disconnected;
        public event EventHandler<bool> ConnectionStatusChanged;

        public int MotorCarrierId { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string VIN { get; set; }

        public int Id { get; set; }

        public bool IsTrailer => false;

        public Guid CoreAssetId { get; set; }

        public string BranchName { get; set; }

        public ConnectedMotorCarrierVehicleWithBt() { }

        public ConnectedMotorCarrierVehicleWithBt(IDevice btDevice, IAdapter btAdapter)
        {
            this.BluetoothDevice = btDevice;
            this._bleAdapter = btAdapter;
            // Because the field defaults to true, a device that is not yet connected flips it to
            // false here. Nothing can have subscribed during construction, so no handler runs.
            IsConnected = BluetoothDevice.State == DeviceState.Connected;
        }

        /// <summary>
        /// Races the adapter's disconnect against a delay. With the default 2000 ms, a disconnect
        /// finishing in 500 ms returns true. One taking 3000 ms returns false after 2000 ms, and
        /// the disconnect is left running.
        /// </summary>
        public async Task<bool> ManualDisconnect(int timeout = 2000)
        {
            if (this.BluetoothDevice != null)
            {
                Log.Debug("ConnectedMotorCarrierVehicleWithBt | Manually disconnecting from " + this.Name);
                var disconnectTask = this._bleAdapter.DisconnectDeviceAsync(BluetoothDevice);
                if (await Task.WhenAny(Task.Delay(timeout), disconnectTask) == disconnectTask)
                {
                    Log.Debug("ConnectedMotorCarrierVehicleWithBt | Manually disconnected from " + this.Name + " successfully");
                    return true;
                }
                else
                {
                    Log.Info($"ConnectedMotorCarrierVehicleWithBt | Timed out while manually disconnecting from {this.Name}. Current BT device state: {this.BluetoothDevice?.State}");
                }
            }
            else
            {
                Log.Warning($"Tried to disconnect from a Bluetooth vehicle that wasn't connected via Bluetooth");
            }

            return false;
        }

        public async Task TryReconnect()
        {
            Log.Debug("ConnectedMotorCarrierVehicleWithBt | Attempting reconnection to " + this.Name);

            // The adapter may still list the device after a dropped link. It is disconnected first
            // so the following connect starts from a clean state.
            var connectedDevice = _bleAdapter.ConnectedDevices
                ?.FirstOrDefault(device => device.Id == BluetoothDevice.Id);

            if(connectedDevice != null)
            {
                try
                {
                    Log.Debug("ConnectedMotorCarrierVehicleWithBt | BT Adapter shows " + this.Name + " is still connected. Attempting disconnect");
                    var disconnectTask = _bleAdapter.DisconnectDeviceAsync(connectedDevice);
                    // Waits up to 20 seconds. On timeout the code only logs and goes on to connect
                    // anyway.
                    if(await Task.WhenAny(disconnectTask, Task.Delay(TimeSpan.FromSeconds(20))) != disconnectTask)
                    {
                        Log.Info("ConnectedMotorCarrierVehicleWithBt | Timed out attempting to disconnect from " + this.Name);
                    }
                }
                catch(Exception se)
                {
                    Log.Verbose(se.ToString());
                }
            }

            try
            {
                // The token cancels the connect after 10 seconds, while the race below allows 20.
                // A hung connect therefore usually ends by cancellation and lands in the catch.
                var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                // Subscribed only for the duration of this attempt. The connected callback does
                // the state update and monitor initialization once the device comes back.
                _bleAdapter.DeviceConnected += DeviceConnectedCallback;
                var connectionTask = _bleAdapter.ConnectToKnownDeviceAsync(BluetoothDevice.Id, cancellationToken: cancellationSource.Token);
                if(await Task.WhenAny(connectionTask, Task.Delay(TimeSpan.FromSeconds(20))) != connectionTask)
                {
                    Log.Info("ConnectedMotorCarrierVehicleWithBt | Timed out attempting to connect to " + this.Name);
                }
            }
            catch(Exception e)
            {
                Log.Debug("IS-33953  Failed to reconnect to " + this.Name + ":\r\n" + e.ToString());
            }
            finally
            {
                // Unsubscribing even on failure or timeout keeps repeated reconnect attempts from
                // stacking callbacks.
                _bleAdapter.DeviceConnected -= DeviceConnectedCallback;
            }
        }

        private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // The adapter is shared, so events for other devices are ignored. The IsConnected
            // check skips the log when the vehicle is already marked disconnected.
            if (e.Device.Id == BluetoothDevice.Id && IsConnected)
            {
                Log.Debug($"IS-33953 ConnectedMotorCarrierVehicleWithBt | Lost connection to BT device - {this.Name} [{e?.Device?.Id}] | Error: {e?.ErrorMessage}");
                IsConnected = false;
            }
        }
        
        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // No IsConnected check is needed here, because the setter does nothing when the value
            // does not change.
            if (e.Device.Id == BluetoothDevice.Id)
            {
                Log.Debug($"IS-33953 ConnectedMotorCarrierVehicleWithBt | Disconnected from BT device - {this.Name} [{e?.Device?.Id}]");

                IsConnected = false;
            }
        }

        /// <summary>
        /// An async void event handler, so its exceptions are caught and logged here rather than
        /// observed by the adapter.
        /// </summary>
        private async void DeviceConnectedCallback(object sender, DeviceEventArgs e)
        {
            // The adapter is shared, so connections of other devices are ignored.
            if (e.Device.Id != BluetoothDevice.Id)
            {
                return;
            }
            Log.Info("ConnectedMotorCarrierVehicleWithBt | Reconnected after disconnect");
            // Replaces the stored device with the instance the adapter reports, so later id
            // comparisons and state reads use the reconnected object.
            BluetoothDevice = e.Device;
            IsConnected = BluetoothDevice.State == DeviceState.Connected;
            try
            {
                // Gives the monitor 2000 ms to set up its data connection. A false result leads to
                // a manual disconnect, so the vehicle does not stay connected without data.
                if (!await this.Monitor.InitAsync(2000))
                {
                    try
                    {
                        Log.Warning($"IS-33953  VehicleContextService - could not initialize data connection to {this.Name} [{this.Id}] - disconnecting");
                        await this.ManualDisconnect();
                    }
                    catch (Exception e2)
                    {
                        Log.Error(e2.ToString());
                    }
                    return;
                }
            }
            catch(Exception e3)
            {
                Log.Error(e3, null);
            }
        }

    }
}
