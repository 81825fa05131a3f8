// Stand-in for Plugin.BLE (not served here): namespace Plugin.BLE.Abstractions.EventArgs, the
// event arguments of the Bluetooth state, discovery, connection-loss and notification events.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs;

public class BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState) : System.EventArgs
{
    public BluetoothState OldState { get; } = oldState;

    public BluetoothState NewState { get; } = newState;
}

public class DeviceEventArgs : System.EventArgs
{
    public IDevice Device { get; set; }
}

public class DeviceErrorEventArgs : DeviceEventArgs
{
}

public class CharacteristicUpdatedEventArgs(ICharacteristic characteristic) : System.EventArgs
{
    public ICharacteristic Characteristic { get; } = characteristic;
}
