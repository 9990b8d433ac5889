// Part of the Plugin.BLE stand-in: a Bluetooth LE device the host offers (see Adapter.Offer). The host sets
// characteristic values; a subscribed characteristic reports each new value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class SimulatedDevice : IDevice
    {
        private readonly List<Service> _services = new List<Service>();

        public SimulatedDevice(string name, Guid? id = null)
        {
            Name = name;
            Id = id ?? Guid.NewGuid();
        }

        public Guid Id { get; }
        public string Name { get; }
        public DeviceState State { get; internal set; }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            lock (_services)
                return Task.FromResult<IService>(_services.FirstOrDefault(s => s.Id == id));
        }

        /// <summary>Host: the device's value of a characteristic changes.</summary>
        public void SetValue(Guid serviceId, Guid characteristicId, byte[] value)
        {
            GetOrAddService(serviceId).GetOrAdd(characteristicId).Update(value);
        }

        /// <summary>Host: the device offers a service (and advertises it) before any value is set.</summary>
        public void AddService(Guid serviceId, params Guid[] characteristicIds)
        {
            var service = GetOrAddService(serviceId);
            foreach (var id in characteristicIds)
                service.GetOrAdd(id);
        }

        internal bool Advertises(Guid[] serviceIds)
        {
            lock (_services)
                return _services.Any(s => serviceIds.Contains(s.Id));
        }

        private Service GetOrAddService(Guid serviceId)
        {
            lock (_services)
            {
                var service = _services.FirstOrDefault(s => s.Id == serviceId);
                if (service == null)
                    _services.Add(service = new Service(serviceId));
                return service;
            }
        }

        private class Service : IService
        {
            private readonly List<Characteristic> _characteristics = new List<Characteristic>();

            public Service(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; }

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
            {
                lock (_characteristics)
                    return Task.FromResult<ICharacteristic>(_characteristics.FirstOrDefault(c => c.Id == id));
            }

            public Characteristic GetOrAdd(Guid id)
            {
                lock (_characteristics)
                {
                    var characteristic = _characteristics.FirstOrDefault(c => c.Id == id);
                    if (characteristic == null)
                        _characteristics.Add(characteristic = new Characteristic(id));
                    return characteristic;
                }
            }
        }

        private class Characteristic : ICharacteristic
        {
            private bool _updating;

            public Characteristic(Guid id)
            {
                Id = id;
            }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Guid Id { get; }
            public byte[] Value { get; private set; } = new byte[0];

            public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
            {
                _updating = true;
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
            {
                _updating = false;
                return Task.CompletedTask;
            }

            public void Update(byte[] value)
            {
                Value = value;
                if (_updating)
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
