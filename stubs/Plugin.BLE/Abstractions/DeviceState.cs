// Stand-in for Plugin.BLE.Abstractions.DeviceState.
namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited
    }
}
