// Stand-in for Plugin.BLE (not served here): namespace Plugin.BLE.Abstractions.Contracts, the
// Bluetooth, adapter, device, service and characteristic contracts, with only the members the app uses.
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts;

public enum BluetoothState
{
    Unknown,
    Unavailable,
    Unauthorized,
    TurningOn,
    On,
    TurningOff,
    Off
}

public interface IBluetoothLE
{
    event EventHandler<BluetoothStateChangedArgs> StateChanged;

    BluetoothState State { get; }

    IAdapter Adapter { get; }
}

public interface IAdapter
{
    event EventHandler<DeviceEventArgs> DeviceDiscovered;

    event EventHandler<DeviceEventArgs> DeviceAdvertised;

    event EventHandler ScanTimeoutElapsed;

    event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

    /// <summary>Scan length in milliseconds.</summary>
    int ScanTimeout { get; set; }

    /// <summary>Returns when the scan ends: after ScanTimeout (raising ScanTimeoutElapsed), on
    /// StopScanningForDevicesAsync, or when token is cancelled.</summary>
    Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null,
                                      bool allowDuplicatesKey = false, CancellationToken token = default);

    Task StopScanningForDevicesAsync();

    Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

    Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

    Task DisconnectDeviceAsync(IDevice device);
}

public interface IDevice
{
    Guid Id { get; }

    string Name { get; }

    Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns null when the device has no service with this id.</summary>
    Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Returns the negotiated ATT MTU.</summary>
    Task<int> RequestMtuAsync(int requestValue);
}

public interface IService
{
    Guid Id { get; }

    /// <summary>Returns null when the service has no characteristic with this id.</summary>
    Task<ICharacteristic> GetCharacteristicAsync(Guid id, CancellationToken cancellationToken = default);
}

public interface ICharacteristic
{
    event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

    /// <summary>The last value notified; set before ValueUpdated is raised.</summary>
    byte[] Value { get; }

    /// <summary>Returns 0 on success, otherwise a GATT error code.</summary>
    Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

    Task StartUpdatesAsync(CancellationToken cancellationToken = default);

    Task StopUpdatesAsync(CancellationToken cancellationToken = default);
}
