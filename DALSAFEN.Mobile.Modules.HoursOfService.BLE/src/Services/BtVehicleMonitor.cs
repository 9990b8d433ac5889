/*
 * Connects to a vehicle's Bluetooth LE hours-of-service service and subscribes to its ignition,
 * ECM, GPS, VIN and cell-network characteristics. Each notification becomes events, log records
 * and dispatched messages. InitAsync first detaches handlers left from an earlier run, then
 * subscribes each characteristic through ListenToCharacteristic. That method records every
 * subscription in _existingListeners, so a later InitAsync or Dispose can detach it. The handlers
 * keep per-monitor state: the last ignition message for de-duplication, a floor for engine hours,
 * and the last invalid GPS status logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services
{
    class BtVehicleMonitor : IVehicleMonitor, IDisposable
    {
        /*
         Object representing the BT device and connected GPS / ECM monitor device
         */

        ConnectedMotorCarrierVehicleWithBt _vehicle;
        public IECM_LogService ECM_LogService { get; set; }
        IMessageDispatcher _messageDispatcher;
        public IMessageDispatcher MessageDispatcher
        {
            get
            {
                return _messageDispatcher;
            }
        }
        ICharacteristic _ecmCharacteristic;
        
        public int InstanceId { get; set; }
        
        public bool IsActive { get; set; } = false;

        public bool IsConnected
        {
            get
            {
                // Reflects the live device state rather than IsActive, so a connected device can
                // still have failed subscriptions.
                return _vehicle?.BluetoothDevice?.State == DeviceState.Connected;
            }
        }

        public BtVehicleMonitor(ConnectedMotorCarrierVehicleWithBt vehicle, IECM_LogService log, IMessageDispatcher messageDispatcher)
        {
            _vehicle = vehicle;
            ECM_LogService = log;
            _messageDispatcher = messageDispatcher;

            // Each monitor takes the next value of the static counter, so the first one created
            // gets 0. Within this class the id only appears in log text.
            InstanceId = _instanceCounter++;
            Log.Info($"BtVehicleMonitor - Created new monitor [{this.InstanceId}] for {vehicle?.Name} [{vehicle?.Id}]");
        }



        public event EventHandler<IEngineControlModuleReading> NewReading;

        public event EventHandler<IIgnitionStateChangeMessage> IgnitionStateUpdated;

        public event EventHandler<ILocation> LocationUpdated;

        public event EventHandler<string> VinUpdated;

        public event EventHandler<string> PhoneNumberUpdated;

        public event EventHandler<string> PhoneNetworkIdUpdated;

        /// <summary>
        /// Last non-fix GPS status that was logged, so a repeated bad status is logged once rather
        /// than on every notification; null until the first one.
        /// </summary>
        GpsCharacteristicData.GPS_Status? _last_Invalid_GPS_Status = null;
        /// <summary>
        /// Last ignition message passed on; null before the first.
        /// </summary>
        IIgnitionStateChangeMessage _last_ignition_message;
        /// <summary>
        /// Floor for reported engine hours. It is raised by ECM readings and reset to zero when
        /// ignition turns off.
        /// </summary>
        decimal _last_total_engine_hours = 0;

        /// <summary>
        /// Async method to find the bluetooth device and register for data notifications
        /// </summary>
        /// <param name="millisecondTimeout"></param>
        public async Task<bool> InitAsync(int millisecondTimeout)
        {
            // The inner task is not cancelled on timeout. It keeps running and may still subscribe
            // characteristics and set IsActive after this overload has returned false.
            Task<bool> initTask = InitAsync();
            bool initOK = false;
            if (initTask != await Task.WhenAny(Task.Delay(millisecondTimeout), initTask))
            {
                Log.Info("Timed out initializing BtVehicleMonitor");
            }
            else
            {
                // Result does not block here, because WhenAny returned initTask and so it has
                // already completed. InitAsync catches its own exceptions, so this yields a bool.
                initOK = initTask.Result;
                if (!initOK)
                {
                    Log.Info("Failed to initialize BT connection");
                }
            }
            return initOK;
        }

        public async Task<bool> InitAsync()
        {
            Log.Info("BtVehicleMonitor.InitAsync()");

            /* Remove existing handlers */
            while (_existingListeners?.Keys?.FirstOrDefault() is ICharacteristic existingGeneralCharacteristic)
            {
                existingGeneralCharacteristic.ValueUpdated -= _existingListeners[existingGeneralCharacteristic];
                try
                {
                    await existingGeneralCharacteristic.StopUpdatesAsync(new CancellationTokenSource(3000).Token);
                }
                catch (Exception e)
                {
                    Log.Warning(e, $"Failed to stop updates on existing BT listener for characteristic {existingGeneralCharacteristic?.Id}");
                }
                _existingListeners.Remove(existingGeneralCharacteristic);
            }

            // IsActive stays false while subscribing and becomes true only if all five
            // characteristics subscribe.
            IsActive = false;
            bool initOk = false;
            try
            {
                if (_vehicle?.BluetoothDevice != null)
                {
                    /* Start listenting to relevant BLE characteristics for motor carrier data */
                    IService service = await _vehicle.BluetoothDevice.GetServiceAsync(Guid.Parse("569a1104-b87f-490c-92cb-11ba5ea5167c"));
                    if (service != null)
                    {
                        var ignitionOk = await ListenToCharacteristic(service, "569a4000-b87f-490c-92cb-11ba5ea5167c", "Ignition", GeneralCharacteristicOnValueUpdated);
                        var ecmOk = await ListenToCharacteristic(service, "569a4001-b87f-490c-92cb-11ba5ea5167c", "ECM", EcmCharacteristicOnValueUpdated);
                        var gpsOk = await ListenToCharacteristic(service, "569a4002-b87f-490c-92cb-11ba5ea5167c", "GPS", GpsCharacteristicOnValueUpdated);
                        var vinOk = await ListenToCharacteristic(service, "569a4003-b87f-490c-92cb-11ba5ea5167c", "VIN", VinCharacteristicOnValueUpdated);
                        var cellOk = await ListenToCharacteristic(service, "569a4004-b87f-490c-92cb-11ba5ea5167c", "Cell Network", CellNetworkIdentificationCharacteristicOnValueUpdated);
                        // Kept so the ECM handler can compare the notifying sender against it.
                        _ecmCharacteristic = await service.GetCharacteristicAsync(Guid.Parse("569a4001-b87f-490c-92cb-11ba5ea5167c"));

                        Log.Info($"BtVehicleMonitor | Listening for BLE events from {_vehicle?.Name} on monitor [{this.InstanceId}]");

                        // One failure makes the whole result false, yet characteristics that did
                        // subscribe stay attached and recorded.
                        initOk = ignitionOk && ecmOk && gpsOk && vinOk && cellOk;
                        this.IsActive = initOk;
                    }
                    else
                    {
                        Log.Warning($"Could not find HOS service on {_vehicle?.Name} [{_vehicle?.Id}] {_vehicle?.BluetoothDevice?.Name}");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"BtVehicleMonitor | Failed while starting to monitor BLE from {_vehicle?.Name} ({_vehicle?.Id}) {_vehicle?.BluetoothDevice?.Name}");
            }

            return initOk;
        }

        async Task<bool> ListenToCharacteristic(IService service, string characteristicGuid, string friendlyName, EventHandler<CharacteristicUpdatedEventArgs> handler)
        {
            bool listeningOk = false;
            try
            {
                string vehicleDescription = $"{_vehicle?.Name} [{_vehicle?.Id}] {_vehicle?.BluetoothDevice?.Name}";
                var characteristic = await service.GetCharacteristicAsync(Guid.Parse(characteristicGuid));
                if (characteristic != null)
                {
                    // Removing before adding keeps the handler from being attached twice to the
                    // same characteristic object.
                    characteristic.ValueUpdated -= handler;
                    characteristic.ValueUpdated += handler;
                    // Recorded before StartUpdatesAsync, so a characteristic whose start fails is
                    // still detached later, even though this method returns false.
                    _existingListeners.Add(characteristic, handler);
                    Log.Verbose($"BtVehicleMonitor | Added listener for characteristic {characteristicGuid}");
                    await characteristic.StartUpdatesAsync();
                    listeningOk = true;
                }
                else
                {
                    Log.Warning($"Failed to find {friendlyName} characteristic on {vehicleDescription}");
                }
            }
            catch (Exception e)
            {
                Log.Warning($"Failed to connect to {friendlyName} characteristic {e.ToString()}");
            }

            return listeningOk;
        }

        /// <summary>
        /// Maps each subscribed characteristic to its handler. It is filled by
        /// ListenToCharacteristic and emptied by InitAsync and Dispose.
        /// </summary>
        Dictionary<ICharacteristic, EventHandler<CharacteristicUpdatedEventArgs>> _existingListeners = new Dictionary<ICharacteristic, EventHandler<CharacteristicUpdatedEventArgs>>();



        void GeneralCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs characteristicUpdatedEventArgs)
        {
            var results = GeneralCharacteristicData.FromBytes(characteristicUpdatedEventArgs.Characteristic.Value);
            if (results != null)
            {
                DomainIgnitionStateChangeMessage ignitionMessage = new DomainIgnitionStateChangeMessage()
                {
                    IgnitionOn = results.IgnitionOn,
                    Timestamp = results.CurrentTime,
                    LastIgnitionEventTime = results.LastIgnitionEventTime
                };

                // A duplicate has the same IgnitionOn and the same LastIgnitionEventTime.
                // Timestamp is not compared, so a repeat carrying only a newer current time is
                // dropped. With no previous message the null-conditional gives null, which never
                // equals a bool, so the first message always passes.
                if (_last_ignition_message?.IgnitionOn == ignitionMessage.IgnitionOn
                    && _last_ignition_message?.LastIgnitionEventTime == ignitionMessage.LastIgnitionEventTime)
                {
                    Log.Verbose($"Ignoring duplicate ignition message");
                    return;
                }

                // Ignition off resets the engine-hours floor, so the first reading afterwards is
                // accepted even if it is lower than the last value.
                if (ignitionMessage.IgnitionOn == false)
                {
                    _last_total_engine_hours = default(decimal);
                }
                
                _last_ignition_message = ignitionMessage;
                
                // Consumers get the message in this order: ECM log, IgnitionStateUpdated, then the
                // dispatcher, each with the vehicle as source.
                ECM_LogService?.RecordData(_vehicle, ignitionMessage);
                IgnitionStateUpdated?.Invoke(_vehicle, ignitionMessage);
                _messageDispatcher?.Dispatch(new AssetMessage<IIgnitionStateChangeMessage>(_vehicle, ignitionMessage));
            }
        }

        void EcmCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs characteristicUpdatedEventArgs)
        {
            // A mismatched sender is only logged; the value is still parsed and reported.
            if (sender is ICharacteristic senderCharacteristic &&
                senderCharacteristic != _ecmCharacteristic)
            {
                Log.Info($"BtVehicleMonitor | Saw update seemingly for {_vehicle?.Name}, however sender BLE char didn't match observed BLE char");
            }

            var readingData = EcmCharacteristicData.FromBytes(characteristicUpdatedEventArgs.Characteristic.Value);

            //until it's guaranteed not to be an issue, make sure our cumulative engine hours reported are non-decreasing
            if (readingData?.TotalEngineHours > _last_total_engine_hours)
            {
                // New maximum: with a floor of 1200.5, a reading of 1201.0 stores 1201.0.
                _last_total_engine_hours = readingData.TotalEngineHours.Value;
            }
            else
            {
                // Lower, equal or missing hours are replaced by the floor, since a lifted
                // comparison with null is false. A floor of 1200.5 with a reading of 1199.0 or
                // null reports 1200.5; after ignition off a null reading reports 0.
                readingData.TotalEngineHours = _last_total_engine_hours;
            }

            Log.Debug($"BtVehicleMonitor [{this.InstanceId}] | {_vehicle?.Name} Odometer update: {readingData.EngineOdometer} | {readingData.DerivedOdometer} Timestamp: {readingData.Timestamp}");


            // Logged before subscribers and the dispatcher see it, so the record is kept even if
            // they throw.
            ECM_LogService?.RecordData(_vehicle, readingData);
            try
            {
                NewReading?.Invoke(_vehicle, readingData);
                _messageDispatcher?.Dispatch(new AssetMessage<IEngineControlModuleReading>(_vehicle, readingData));
            }
            catch (Exception e)
            {
                Log.Error(e, $"BtVehicleMonitor [{this.InstanceId}] | {_vehicle?.Name}");
                // After logging, the exception propagates out of the BLE value-updated handler.
                throw;
            }

            // Checked after the invoke, so it only adds a log line; the reading has already
            // reached the log service and dispatcher.
            if (NewReading == null)
            {
                Log.Info($"BtVehicleMonitor [{this.InstanceId}] - Got ECM data, but nothing seems to be listening for data from {_vehicle?.Name} [{_vehicle?.Id}]");
            }
        }

        void GpsCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs characteristicUpdatedEventArgs)
        {
            // Notifications are not parsed at all while nothing subscribes to LocationUpdated.
            if (LocationUpdated != null)
            {
                var results = GpsCharacteristicData.FromBytes(characteristicUpdatedEventArgs.Characteristic.Value);
                // A location is reported only with an in-fix status and both coordinates non-zero,
                // so a fix at exactly 0.0 latitude or longitude is dropped without a log line.
                if (results != null &&
                    results.Status == GpsCharacteristicData.GPS_Status.InFix &&
                    results.Latitude != 0.0 && results.Longitude != 0.0)
                {
                    LocationUpdated?.Invoke(_vehicle, results);
                }
                else
                {
                    if(results.Status != GpsCharacteristicData.GPS_Status.InFix)
                    {
                        // A status that differs from the last one logged is logged again, so
                        // alternating bad statuses log each switch. A later valid fix does not
                        // clear this value.
                        if(results.Status != _last_Invalid_GPS_Status)
                        {
                            _last_Invalid_GPS_Status = results.Status;
                            Log.Warning($"BtVehicleMonitor | Saw invalid GPS status: {results.Status}, ignoring future messasge with the same status");
                        }
                    }
                }
            }
        }

        void VinCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs characteristicUpdatedEventArgs)
        {
            // The whole value is decoded as UTF-8 and trimmed of surrounding whitespace, with no
            // check on length or format.
            string vin = System.Text.Encoding.UTF8.GetString(characteristicUpdatedEventArgs.Characteristic.Value)?.Trim();

            VinUpdated?.Invoke(_vehicle, vin);
        }

        void CellNetworkIdentificationCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs characteristicUpdatedEventArgs)
        {
            var cellData = CellNetworkIdentificationCharacteristicData.FromBytes(characteristicUpdatedEventArgs.Characteristic.Value);
            // Only IMEIorESN and PhoneNo records raise events, so the two ICCID parts are parsed
            // and dropped. An empty or unparsable value comes back with Key ICCIDpart1 and is
            // dropped as well.
            if(cellData.Key == CellNetworkIdentificationCharacteristicData.Identification.IMEIorESN)
            {
                PhoneNetworkIdUpdated?.Invoke(_vehicle, cellData.Value);
            }
            else if(cellData.Key == CellNetworkIdentificationCharacteristicData.Identification.PhoneNo)
            {
                PhoneNumberUpdated?.Invoke(_vehicle, cellData.Value);
            }
        }


        /// <summary>
        /// Detaches this object's subscribers and its BLE characteristic handlers; a later
        /// InitAsync attaches the handlers again.
        /// </summary>
        public void Dispose()
        {
            NewReading = null;
            IgnitionStateUpdated = null;
            LocationUpdated = null;
            VinUpdated = null;
            PhoneNumberUpdated = null;
            PhoneNetworkIdUpdated = null;
            // Handlers are only detached locally; unlike InitAsync, no StopUpdatesAsync is sent to
            // the device.
            foreach (var existingListener in _existingListeners)
            {
                existingListener.Key.ValueUpdated -= existingListener.Value;
            }
            _existingListeners.Clear();
            IsActive = false;

            Log.Info($"BtVehicleMonitor [{this.InstanceId}] - Removed listeners for data from {_vehicle?.Name} [{_vehicle?.Id}]");
        }

        /// <summary>
        /// Shared by all instances and never reset.
        /// </summary>
        static int _instanceCounter = 0;
    }
}
