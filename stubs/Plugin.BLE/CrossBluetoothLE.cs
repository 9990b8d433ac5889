// Stand-in for Plugin.BLE.CrossBluetoothLE: the one Bluetooth LE radio of the device.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
    }
}
