using AutoMapper;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Factories;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services
{
	/// <summary>
	/// This class is responsible for retrieving a list of
	/// Department of Transportation (DOT) vehicles
	/// (both in device memory and from the server),
	/// scanning for bluetooth devices, connecting to them,
	/// and accumulations notifications from them into
	/// data packets to give to the rest of the application.
	/// </summary>
	internal class BluetoothVehicleScanner : IVehicleScanner, IAssetScanService
	{
		private static readonly Regex _genxSerialRegex = new Regex("^GENX_([0-9]{12})(?:LE)?$");
		private static readonly Regex _gsxSerialRegex = new Regex("^GSX_([0-9]{16})$");

		private IEnumerable<IAsset> _knownVehicles;
		private TaskCompletionSource<bool> _isConnectingToDevice;

		private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;
		private readonly IBluetoothAdapterService _btRadioState;
		private readonly IPopUpService _popUpService;
		private readonly IMapper _automapper;
		private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
		private readonly IVehicleMonitorFactory _vehicleMonitorFactory;
		private readonly IBluetoothLowEnergyPermissionManager _bluetoothLowEnergyPermissionManager;

		/// <inheritdoc/>
		public IMotorCarrierVehicle ConnectedVehicle { get; private set; }

		/// <inheritdoc/>
		public event Action<IMotorCarrierVehicle> VehicleDiscovered;

		/// <inheritdoc/>
		public event Action<IAsset> AssetDiscovered;

		/// <summary>
		/// The BLE Manager instance.
		/// </summary>
		protected virtual IAdapter _bleManager => CrossBluetoothLE.Current.Adapter;

		// Define a list of known BLE Service GUIDs for this class of BTLE device
		private readonly Guid[] _genxBleServiceGuids = new Guid[]
		{
			Guid.Parse("569a1104-b87f-490c-92cb-11ba5ea5167c"),
			Guid.Parse("569a1102-b87f-490c-92cb-11ba5ea5167c")
		};

		/// <summary>
		/// Initializes a new instance of the <see cref="BluetoothVehicleScanner"/> class.
		/// </summary>
		/// <param name="motorCarrierVehicleListService">
		/// API service for retrieving fleet vehicle list.
		/// </param>
		/// <param name="btRadioState">Service for the state of the bluetooth adapter.</param>
		/// <param name="popUpService">Interface for the popup service.</param>
		/// <param name="automapper">Interface for the automapper.</param>
		/// <param name="dalsafenEnvironmentManager">Interface for the environment manager.</param>
		public BluetoothVehicleScanner(
			IMotorCarrierVehicleListService motorCarrierVehicleListService,
			IBluetoothAdapterService btRadioState,
			IPopUpService popUpService,
			AutoMapper.IMapper automapper,
			IDalsafenEnvironmentManager dalsafenEnvironmentManager,
			IVehicleMonitorFactory vehicleMonitorFactory,
			IBluetoothLowEnergyPermissionManager bluetoothLowEnergyPermissionManager)
		{
			_motorCarrierVehicleListService = motorCarrierVehicleListService;
			_btRadioState = btRadioState;
			_popUpService = popUpService;
			_automapper = automapper;
			_dalsafenEnvironmentManager = dalsafenEnvironmentManager;
			_vehicleMonitorFactory = vehicleMonitorFactory;
			_bluetoothLowEnergyPermissionManager = bluetoothLowEnergyPermissionManager;
		}

		/// <inheritdoc/>
		public async Task<bool> ConnectToVehicle(IMotorCarrierVehicle vehicle)
		{
			try
			{
				_isConnectingToDevice = null;

				// Connect to the adapter ONLY IF the asset is actually a bluetooth device
				if (vehicle is ConnectedMotorCarrierVehicleWithBt btVehicle)
				{
					bool scanningPermissionsEnabled = await TryEnableScanningPermissionsAsync();
					if (!scanningPermissionsEnabled)
					{
						return false;
					}

					// Stop scanning before trying to connect
					if (_bleManager.IsScanning)
					{
						await _bleManager.StopScanningForDevicesAsync();
					}

					// Don't try to connect if we're already connected (saves some time on startup)
					if (btVehicle.BluetoothDevice.State == DeviceState.Connected)
					{
						// Returning here happens inside the try, so the finally block still
						// unsubscribes the handler that was never added; removing an unsubscribed
						// handler has no effect.
						return true;
					}

					// Add the event listener in case the connection is quick
					_bleManager.DeviceConnected += OnDeviceConnected;

					try
					{
						await _bleManager.ConnectToDeviceAsync(btVehicle.BluetoothDevice);
					}
					catch (DeviceConnectionException e)
					{
						// Only a connection exception gets one retry after one second; a second
						// failure, or any other exception, falls to the outer catch and returns
						// false.
						Log.Error(e, $"Failed first attempt to connect to device {vehicle?.SerialNumber} Retrying...");
						await Task.Delay(1000);
						await _bleManager.ConnectToDeviceAsync(btVehicle.BluetoothDevice);
					}					
				}

				// If the connect method was called, and then the device connected event was triggered call back (quicker than iOS/Android calling OnDeviceConnected

				if (_isConnectingToDevice?.Task != null)
				{
					// This task exists only after a connect event has fired during this call.
					return await _isConnectingToDevice.Task;
				}

				// Most likely failed to connect to a vehicle
				return false;
			}
			catch (Exception e)
			{
				Log.Error(e, $"Failed to connect to device {vehicle?.SerialNumber}");
			}
			finally
			{
				// Remove the event handler as we're done with it.
				_bleManager.DeviceConnected -= OnDeviceConnected;
			}

			return false;
		}

		/// <inheritdoc/>
		public async Task ScanForAssets(CancellationToken? cancellationToken = null)
		{
			_bleManager.DeviceDiscovered += OnDeviceDiscovered;

			// The motor carrier vehicle list refresh can time out.
			// So we need to let the scanner service continue to populate from system memory
			// And not prevent the user from getting logs.
			var refreshVehicleListTask = Task.Run(async () =>
			{
				if (_knownVehicles is null || !_knownVehicles.Any())
				{
					_knownVehicles = await _motorCarrierVehicleListService.GetCurrentMotorCarrierFleetAsync();
				}
			});

			bool scanningPermissionsEnabled = await TryEnableScanningPermissionsAsync();
			if (!scanningPermissionsEnabled)
			{
				Log.Info($"Bluetooth was not available, couldn't scan for devices");
				// The handler was subscribed at the top, so it must be removed on this early exit
				// as well.
				_bleManager.DeviceDiscovered -= OnDeviceDiscovered;
				return;
			}

			// The refresh is awaited only when no cached list exists. With a cached list it may
			// still be running and can replace the list partway through the scan.
			if (_knownVehicles is null || !_knownVehicles.Any())
			{
				await refreshVehicleListTask;
			}

			// Enumerate any existing connections
			if (_bleManager.ConnectedDevices?.Count > 0)
			{
				IMotorCarrierVehicle knownVehicle = null;
				for (int i = 0; i < _bleManager.ConnectedDevices.Count; i++)
				{
					knownVehicle = GetVehicleByBluetoothDevice(_bleManager.ConnectedDevices[i]) as IMotorCarrierVehicle;

					// The connected vehicle is reported again but not raised as discovered, so
					// listeners are not told about it twice.
					if (ConnectedVehicle != null && knownVehicle?.Id == ConnectedVehicle?.Id)
					{
						ReportConnectedDevice(_bleManager.ConnectedDevices[i]);
						continue;
					}

					if (knownVehicle != null)
					{
						ReportConnectedDevice(_bleManager.ConnectedDevices[i]);
					}

					// This fires even when the device is not in the fleet, so listeners can
					// receive null.
					VehicleDiscovered?.Invoke(knownVehicle);
					AssetDiscovered?.Invoke(knownVehicle);
				}
			}

			// The current connection is raised again so the UI can list it even if it was not
			// among the adapter's connected devices.
			if (ConnectedVehicle is ConnectedMotorCarrierVehicleWithBt btVehicle && btVehicle.BluetoothDevice.State == DeviceState.Connected)
			{
				VehicleDiscovered?.Invoke(ConnectedVehicle);
			}

			// NOTE: Adding a last scan time query while DFD is connected
			// results in sporadic connection/disconnections of a few seconds.
			if (cancellationToken.HasValue)
			{
				// The scan is filtered to the GENX service GUIDs, so devices that advertise other
				// services are never seen. The await lasts for the whole scan, which is why the
				// discovery handler is removed only afterward.
				await _bleManager.StartScanningForDevicesAsync(
					_genxBleServiceGuids,
					cancellationToken: cancellationToken.Value);
			}
			else
			{
				await _bleManager.StartScanningForDevicesAsync(_genxBleServiceGuids);
			}

			_bleManager.DeviceDiscovered -= OnDeviceDiscovered;
		}

		/// <inheritdoc/>
		public void SetAssetList(IEnumerable<IAsset> assetList)
		{
			_knownVehicles = assetList;
		}

		/// <summary>
		/// A bluetooth device has been detected while scanning,
		/// OS Dependent functionality hooked in for android,
		/// essentially just passthrough on iOS.
		/// </summary>
		/// <param name="sender">Component that fired the event</param>
		/// <param name="e">Event arguments with metadata about the discovered device, including device ID</param>
		private void OnDeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			Log.Info($"Discovered BT Device {e.Device?.Name} {e.Device?.Id}");

			var vehicle = GetVehicleByBluetoothDevice(e.Device);
			if (vehicle is not null)
			{
				if (vehicle is IMotorCarrierVehicle motorCarrierVehicle)
				{
					VehicleDiscovered?.Invoke(motorCarrierVehicle);
				}
				AssetDiscovered?.Invoke(vehicle);
			}
			else
			{
				// Device.Name can be null at this point; the concatenation treats a null name as
				// empty text.
				Log.Info("Discovered vehicle not registered in fleet: " + e.Device.Name);
			}
		}

		/// <summary>
		/// Called when a device has been connected, but note iOS seems to connect faster than Android.
		/// It may be ready to accept notifications immediately if on Apple hardware or iOS.
		/// </summary>
		/// <param name="sender">Component that fired the event</param>
		/// <param name="e">Event arguments that consist of metadata about the device connected to</param>
		private void OnDeviceConnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			// A fresh source is created on every connect event, so a waiting caller only observes
			// the most recent connection.
			_isConnectingToDevice = new TaskCompletionSource<bool>();
			ReportConnectedDevice(e.Device);
			var vehicle = GetVehicleByBluetoothDevice(e.Device);
			// The result is true only when the device maps to a fleet vehicle and is still
			// connected at this moment; an unknown device completes the task with false rather
			// than leaving it pending.
			_isConnectingToDevice.SetResult(vehicle is not null && e.Device?.State == DeviceState.Connected);
		}

		/// <inheritdoc/>
		public IAsset GetVehicleByBluetoothDevice(IDevice device)
		{
			if (!string.IsNullOrWhiteSpace(device?.Name))
			{
				var deviceNameMatch = _genxSerialRegex.Match(device.Name);
				if (!deviceNameMatch.Success)
				{
					deviceNameMatch = _gsxSerialRegex.Match(device.Name);
				}

				if (deviceNameMatch != null &&
					deviceNameMatch.Groups != null &&
					deviceNameMatch.Groups.Count > 0)
				{
					// Group 1 is the serial digits only, without the prefix or the optional "LE"
					// suffix, so "GENX_123456789012LE" matches a fleet entry with serial
					// "123456789012". An unmatched Match still has one group, so a failed match
					// yields an empty value and is rejected by the blank check below.
					var serNo = deviceNameMatch.Groups[1].Value;

					if (_knownVehicles != null && !string.IsNullOrWhiteSpace(serNo))
					{
						// Serials are compared with ordinal, case-sensitive equality; entries with
						// no serial never match.
						var matchingVehicle = _knownVehicles.FirstOrDefault(v => v.SerialNumber?.Equals(serNo) ?? false);
						if (matchingVehicle != null)
						{
							var vehicle = new ConnectedMotorCarrierVehicleWithBt(device, _bleManager);
							// The fleet entry's fields are mapped onto the new Bluetooth vehicle,
							// so every call gives back a new object, never the one held in the
							// fleet list.
							return _automapper.Map<IAsset, ConnectedMotorCarrierVehicleWithBt>(matchingVehicle, vehicle);
						}
					}
				}
			}

			return null;
		}

		public async Task<bool> TryEnableScanningPermissionsAsync()
		{
			// starting in Android 12 and iOS 18, we need to request additional permissions to know devices nearby
			if (!await _bluetoothLowEnergyPermissionManager.CheckRequiredPermissionsAsync())
			{
				// The permission request is preceded by an explanatory alert, and a second refusal
				// ends with another alert and a false result.
				await _popUpService.DisplayAlert(Strings.PopUp_Title_Permission_Popup, Strings.PopUp_Message_PermissionRequired,
					Strings.PopUp_Button_OK);
				if (!await _bluetoothLowEnergyPermissionManager.RequestRequiredPermissionsAsync())
				{
					await _popUpService.DisplayAlert(Strings.PopUp_Title_Permission_Popup, Strings.PopUp_Message_PermissionMissing,
						Strings.PopUp_Button_OK);
						return false;
				}
			}

			// if Bluetooth is off and not set to turn automatically on, display popup
			if (!_btRadioState.IsEnabled && !_btRadioState.IsAutomatic)
			{
				// if we're on the lock screen, wait for the user to return to open app and popup dialog
				if (!_dalsafenEnvironmentManager.AppIsInForeground)
				{
					// This waits for the app to return to the foreground before showing a dialog
					// the user could not otherwise see. If the radio was switched on meanwhile,
					// nothing more is needed.
					await _dalsafenEnvironmentManager.DelayUntilReturnToForeground(TimeSpan.FromSeconds(10000));
					if (_btRadioState.IsEnabled)
					{
						return true;
					}
				}
				await _popUpService.DisplayAlert(Strings.PopUp_Title_Bluetooth_Off, Strings.PopUp_Message_Bluetooth_Off,
					Strings.Button_OK);
			}

			// This is reached on every path that passes the permission check, including when the
			// radio is already on or set to automatic. The result is the radio state after the
			// enable call.
			await _btRadioState.EnableAsync();
			return _btRadioState.IsEnabled;
		}

		/// <summary>
		/// Verify that we know the vehicle and remember it as the selected vehicle
		/// </summary>
		/// <param name="btDevice">the newly connected device</param>
		private void ReportConnectedDevice(IDevice btDevice)
		{
			//validate that we know the vehicle that was just connected to:
			if (GetVehicleByBluetoothDevice(btDevice) is ConnectedMotorCarrierVehicleWithBt connectedVehicle)
			{
				// A new monitor is created on each report, so reporting the same device twice
				// replaces its monitor and the ConnectedVehicle object.
				connectedVehicle.Monitor = _vehicleMonitorFactory.CreateVehicleMonitor(connectedVehicle);
				ConnectedVehicle = connectedVehicle;
			}
		}
	}
}
