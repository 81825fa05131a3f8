// Stand-in for Plugin.BLE (not served here): CrossBluetoothLE, the entry point the app reads the
// Bluetooth state and the adapter from. Its radio reaches only the simulated wallbox (Simulator/).
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Simulator;

namespace Plugin.BLE;

public static class CrossBluetoothLE
{
    private static readonly Lazy<BluetoothLE> Instance = new(() => new BluetoothLE());

    public static IBluetoothLE Current => Instance.Value;

    internal static BluetoothLE Radio => Instance.Value;
}
