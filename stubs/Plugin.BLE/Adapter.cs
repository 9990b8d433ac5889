// Stand-in for the Plugin.BLE adapter (the phone's Bluetooth LE radio): it sees the devices the host offers
// (Offer), connects to them while they are offered, and loses them when the host withdraws them (Withdraw).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public class Adapter : IAdapter
    {
        private readonly List<SimulatedDevice> _inRange = new List<SimulatedDevice>();
        private readonly List<IDevice> _connected = new List<IDevice>();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public bool IsScanning { get; private set; }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (_connected) return _connected.ToList(); }
        }

        /// <summary>Host: a device comes in range.</summary>
        public void Offer(SimulatedDevice device)
        {
            lock (_inRange)
                if (!_inRange.Contains(device))
                    _inRange.Add(device);
        }

        /// <summary>Host: a device goes out of range; a connection to it is lost.</summary>
        public void Withdraw(SimulatedDevice device)
        {
            lock (_inRange)
                _inRange.Remove(device);
            if (RemoveConnected(device))
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Out of range" });
        }

        /// <summary>Reports each offered device advertising one of the services, then ends the scan.</summary>
        public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default)
        {
            IsScanning = true;
            try
            {
                foreach (var device in InRange().Where(d => serviceUuids == null || serviceUuids.Length == 0 || d.Advertises(serviceUuids)))
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
            }
            finally
            {
                IsScanning = false;
            }
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            var simulated = InRange().FirstOrDefault(d => d.Id == device?.Id);
            if (simulated == null)
                throw new DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, "Device is not in range");
            simulated.State = DeviceState.Connected;
            lock (_connected)
                if (!_connected.Contains(simulated))
                    _connected.Add(simulated);
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = simulated });
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default)
        {
            var device = InRange().FirstOrDefault(d => d.Id == deviceGuid);
            if (device == null)
                throw new DeviceConnectionException(deviceGuid, null, "Device is not in range");
            await ConnectToDeviceAsync(device, cancellationToken);
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (RemoveConnected(device))
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        private bool RemoveConnected(IDevice device)
        {
            bool removed;
            lock (_connected)
                removed = _connected.RemoveAll(d => d.Id == device?.Id) > 0;
            if (device is SimulatedDevice simulated)
                simulated.State = DeviceState.Disconnected;
            return removed;
        }

        private List<SimulatedDevice> InRange()
        {
            lock (_inRange)
                return _inRange.ToList();
        }
    }
}
