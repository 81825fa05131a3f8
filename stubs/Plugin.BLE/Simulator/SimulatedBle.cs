// Stand-in for Plugin.BLE (not served here): the radio, adapter, device, service and characteristic
// behind the contracts. There is no real radio: the only device in range is the simulated wallbox.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Simulator;

public sealed class BluetoothLE : IBluetoothLE
{
    internal BluetoothLE() => Adapter = new Adapter(this);

    public event EventHandler<BluetoothStateChangedArgs> StateChanged;

    public BluetoothState State { get; private set; } = BluetoothState.On;

    public IAdapter Adapter { get; }

    /// <summary>Switches the simulated radio, e.g. to Off; an open link is dropped when it leaves On.</summary>
    public void SetState(BluetoothState state)
    {
        var old = State;
        if (old == state) return;
        State = state;
        if (state != BluetoothState.On) Wallbox.Current.Drop(false);
        StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
    }
}

internal sealed class Adapter(BluetoothLE radio) : IAdapter
{
    private const int AdvertisingIntervalMs = 200;
    private CancellationTokenSource _scan;

    public event EventHandler<DeviceEventArgs> DeviceDiscovered;
    public event EventHandler<DeviceEventArgs> DeviceAdvertised;
    public event EventHandler ScanTimeoutElapsed;
    public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

    public int ScanTimeout { get; set; } = 10000;

    public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null,
                                                   bool allowDuplicatesKey = false, CancellationToken token = default)
    {
        if (radio.State != BluetoothState.On) return;
        var scan = CancellationTokenSource.CreateLinkedTokenSource(token);
        // A scan that is already running is cancelled and replaced by this one, whereas Plugin.BLE
        // returns at once from a second start while it is still scanning.
        Cancel(Interlocked.Exchange(ref _scan, scan));
        var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
        var discovered = false;
        try
        {
            while (true)
            {
                var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                {
                    ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
                    return;
                }

                await Task.Delay(Math.Min(left, AdvertisingIntervalMs), scan.Token);
                var device = Wallbox.Current.Advertising ? Wallbox.Current.Device : null;
                var names = scanFilterOptions?.DeviceNames;
                if (device == null || names is { Length: > 0 } && !names.Contains(device.Name) || deviceFilter?.Invoke(device) == false)
                    continue;
                // The first advertisement seen in a scan is a discovery; every one is an advertisement.
                if (!discovered) DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                discovered = true;
                if (!scan.IsCancellationRequested) DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            Interlocked.CompareExchange(ref _scan, null, scan);
            scan.Dispose();
        }
    }

    public Task StopScanningForDevicesAsync()
    {
        Cancel(Volatile.Read(ref _scan));
        return Task.CompletedTask;
    }

    private static void Cancel(CancellationTokenSource scan)
    {
        try
        {
            scan?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // That scan has already ended.
        }
    }

    /// <summary>
    /// This stub ignores the connect parameters, whereas Plugin.BLE passes AutoConnect on to the
    /// Android connect call.
    /// </summary>
    public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (radio.State != BluetoothState.On || device is not Device d) throw new DeviceConnectionException($"Cannot connect to {device}");
        // As a phone's connect waits for a device that is away, this waits while the wallbox restarts.
        while (d.Wallbox.Restarting)
            await Task.Delay(AdvertisingIntervalMs, cancellationToken);
        d.Wallbox.Connect();
    }

    public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
    {
        var wallbox = Wallbox.Current;
        if (wallbox.Device.Id != deviceGuid) throw new DeviceConnectionException($"No device {deviceGuid} in range");
        await ConnectToDeviceAsync(wallbox.Device, connectParameters, cancellationToken);
        return wallbox.Device;
    }

    public Task DisconnectDeviceAsync(IDevice device)
    {
        (device as Device)?.Wallbox.Disconnect();
        return Task.CompletedTask;
    }

    internal void RaiseConnectionLost(Device device) => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
}

internal sealed class Device(Wallbox wallbox, Guid id, string name) : IDevice
{
    internal Wallbox Wallbox { get; } = wallbox;

    /// <summary>Negotiated ATT MTU; a notification carries at most Mtu - 3 bytes.</summary>
    internal int Mtu { get; set; } = 23;

    public Guid Id { get; } = id;

    public string Name { get; } = name;

    public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<IService>>(Wallbox.Services());

    public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult<IService>(Wallbox.Services().FirstOrDefault(s => s.Id == id));

    public Task<int> RequestMtuAsync(int requestValue)
    {
        Mtu = Math.Clamp(requestValue, 23, 517);
        return Task.FromResult(Mtu);
    }

    public override string ToString() => $"{Name} ({Id})";
}

internal sealed class Service(Guid id, params Characteristic[] characteristics) : IService
{
    public Guid Id { get; } = id;

    public Task<ICharacteristic> GetCharacteristicAsync(Guid id, CancellationToken cancellationToken = default)
        => Task.FromResult<ICharacteristic>(characteristics.FirstOrDefault(c => c.Id == id));
}

/// <summary>A characteristic of the current link. Writes go to the wallbox handler; notifications
/// reach subscribers only while updates are started.</summary>
internal sealed class Characteristic(Wallbox wallbox, int link, Guid id, Action<byte[]> onWrite = null) : ICharacteristic
{
    private const int MaxAttributeLength = 512;
    private const int GattInvalidAttributeLength = 13;

    public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

    public Guid Id { get; } = id;

    /// <summary>The connection this characteristic belongs to; it is dead once that link is gone.</summary>
    internal int Link { get; } = link;

    public byte[] Value { get; private set; } = [];

    internal bool Notifying { get; private set; }

    public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (data.Length > MaxAttributeLength) return Task.FromResult(GattInvalidAttributeLength);
        wallbox.Write(this, onWrite ?? throw new InvalidOperationException($"Characteristic {Id} is not writable"), data);
        return Task.FromResult(0);
    }

    public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        wallbox.EnsureLink(this);
        Notifying = true;
        return Task.CompletedTask;
    }

    public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
    {
        Notifying = false;
        return Task.CompletedTask;
    }

    internal void Raise(byte[] value)
    {
        if (!Notifying) return;
        Value = value;
        ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
    }
}
