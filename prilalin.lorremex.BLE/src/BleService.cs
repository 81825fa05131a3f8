/*
 * Manages one Bluetooth LE link to a charger picked by serial number, and sends it encoded
 * protocol requests. ScanAsync either reconnects by a stored device id or scans for the advertised
 * name "PrilalinBox_" plus the serial. It then records the device and serial in fields that every
 * later request reads. Each request method builds an action object around the connected device,
 * encodes a request with the shared VelleVoEncoder, and writes it whole or in 20-byte pieces;
 * replies are left to the action. Link loss, Bluetooth switching off, and the firmware update
 * sequence (OtaFlashAsync, then OtaRetrieveMtuAsync, then OtaYModemAsync) all reset the same
 * connection state. Outcomes and errors go out as messages on the injected bus, which also
 * delivers the DeviceOta and DeviceDisconnect commands.
 */
using System.Text.Json.Nodes;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace prilalin.lorremex.BLE;

using prilalin.lorremex.BLE.BleActions;
using prilalin.lorremex.BLE.BleActions.ConfigurationActions;
using prilalin.lorremex.BLE.ConnectionWrapper;
using vellevo;
using vellevo.Protocol;
using vellevo.Protocol.Request;
using vellevo.Utils;
using static vellevo.VelleVoEncoder;

/// <summary>
/// Holds at most one connected charger at a time. A connect to a different serial drops the current
/// one first, and every request method targets whichever device is held when it is called.
/// </summary>
public class BleService : IBleService
{
    /// <summary>
    /// Single-permit gate shared by all instances. It allows at most one holder at a time.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);

    /// <summary>
    /// Largest payload per BLE write for requests sent in chunks. A 45-byte request becomes three
    /// writes of 20, 20 and 5 bytes.
    /// </summary>
    private const int NewProtocolSendMtu = 20;

    private readonly ILogger<BleService> _logger;
    /// <summary>
    /// Each action object gets its own typed logger created from this factory at the moment the
    /// request method runs.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Message bus used in both directions: status, errors and results go out through it, and the
    /// DeviceOta and DeviceDisconnect commands arrive through the subscriptions made in
    /// SubscribeMessages.
    /// </summary>
    private readonly ISendMessages _sender;
    /// <summary>
    /// Read and written only after a successful scan connect, to store the BLE id and connection
    /// time on the matching wallbox record.
    /// </summary>
    private readonly IWallboxRepository _wallboxRepository;
    /// <summary>
    /// Read only by OtaYModemAsync, which loads both firmware images from it by profile name,
    /// profile id and version.
    /// </summary>
    private readonly IFirmwareRepository _firmwareRepository;
    private readonly IOtaConfigurationService _otaConfigurationService;
    /// <summary>
    /// Decides which parameter ids ReadParametersAsync asks for and which parameter values
    /// WriteParametersAsync sends, so changing what is read or written happens there rather than in
    /// this class.
    /// </summary>
    private readonly IBleParametersService _bleCompatibilityService;
    /// <summary>
    /// Scanning, stopping, connecting and disconnecting are run through this, and it is also handed
    /// to every action object.
    /// </summary>
    private readonly IMainThread _mainThread;
    private readonly IBluetoothLE _ble;
    private readonly IAdapter _adapter;
    private readonly IWeakEventManager<BluetoothStateChangedArgs> _bleWeakEventManager;
    private readonly IWeakEventManager _weakEventManager;
    /// <summary>
    /// Filled by the discovery handler with every device whose name has the wallbox prefix,
    /// possibly with duplicates. It is cleared at the start of each ScanAsync, on a failed scan, on
    /// disconnect and on link loss, and read only after the scan call returns to pick the exact
    /// name.
    /// </summary>
    private readonly IList<IDevice> _discoveredDevices;
    /// <summary>
    /// A non-null value means connected. It is set only by the two connect paths and cleared by
    /// InnerDisconnect and InnerDeviceConnectionLost. Request methods pass it with the
    /// null-forgiving operator, so calling them while it is null hands null to the action.
    /// </summary>
    private IDevice? _connectedDevice;
    /// <summary>
    /// Guards only the check-and-clear of _connectedDevice in InnerDeviceConnectionLost. The
    /// connect and disconnect paths write the field without taking it.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// One encoder instance builds the bytes for every request in this class.
    /// </summary>
    private readonly VelleVoEncoder _encoder;
    /// <summary>
    /// Within this class it is only used by InnerDisconnect, which empties its buffer between
    /// connections.
    /// </summary>
    private readonly VelleVoDecoder _decoder;
    /// <summary>
    /// Set just before a direct or scanned connect attempt and compared by the discovery handler to
    /// stop scanning early. It is not reset afterwards, so it keeps the last requested serial.
    /// </summary>
    private string? _serialToConnect;
    private readonly IWallboxCommandsCompatibilityService _wallboxCommandsCompatibilityService;

    /// <summary>
    /// Returns connected device serial number.
    /// </summary>
    public string? GetConnectedDeviceSerialNumber()
    {
        // The serial is returned only while a device object is held. After a disconnect this gives
        // null rather than the empty string the serial field is reset to.
        if (_connectedDevice != null)
            return _connectedDeviceSerialNumber;
        
        return null;
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so "abc" does not match "ABC". A device held
    /// with an empty serial, as during the window in ScanAndConnectToDevice, is reported as not
    /// connected.
    /// </summary>
    public bool IsConnectedTo(string serialNumber)
    {
        var currentSerialNumber = GetConnectedDeviceSerialNumber();
        // Empty and null serials never match, so an empty request serial cannot look connected.
        return !string.IsNullOrEmpty(currentSerialNumber) && currentSerialNumber == serialNumber;
    }

    /// <summary>
    /// Null before the first connection and the empty string after any disconnect. It is set
    /// together with _connectedDevice in the known-device path, but only after the repository
    /// update in the scan path.
    /// </summary>
    private string? _connectedDeviceSerialNumber;

    /// <summary>
    /// This class only reads the flag and resets it to false. While it is true, the next link loss
    /// is turned into FwInstalled and an automatic rescan for the same serial.
    /// </summary>
    public bool IsWaitingForInstallFw { get; set; }

    public BleService(ISendMessages sender,
                      IWallboxRepository wallboxRepository,
                      IFirmwareRepository firmwareRepository,
                      IBLEMessageValidatorsService bleMessageValidatorsService,
                      IWeakEventManager<BluetoothStateChangedArgs> bleWeakEventManager,
                      IMainThread mainThread,
                      IOtaConfigurationService otaConfigurationService,
                      IWeakEventManager weakEventManager,
                      IBleParametersService bleCompatibilityService,
                      IWallboxCommandsCompatibilityService wallboxCommandsCompatibilityService,
                      ILoggerFactory loggerFactory,
                      ILogger<BleService> logger)
    {
        _sender = sender;
        _wallboxRepository = wallboxRepository;
        _firmwareRepository = firmwareRepository;
        _mainThread = mainThread;
        // Plugin.BLE singletons, so every BleService instance shares the same adapter and its
        // events.
        _ble = CrossBluetoothLE.Current;
        _adapter = CrossBluetoothLE.Current.Adapter;
        // Scan length in milliseconds. OnAdapterOnScanTimeoutElapsed fires after 5 s without the
        // target being found.
        _adapter.ScanTimeout = 5000;
        // Plain list owned by this instance. The discovery handler appends to it, while the
        // connect, failure and disconnect paths clear it.
        _discoveredDevices = new List<IDevice>();
        _encoder = new VelleVoEncoder();
        // The decoder is built from the validators service, and that service is not kept after
        // construction.
        _decoder = VelleVoFactory.Decoder(bleMessageValidatorsService);
        _otaConfigurationService = otaConfigurationService;

        // Every state change is forwarded. Only a switch to Off is also treated as a lost
        // connection.
        _ble.StateChanged += async (s, e) =>
                             {
                                 // Logged for every transition, including TurningOn and
                                 // TurningOff.
                                 _logger.LogDebug($"The bluetooth state changed to {e.NewState}");

                                 // Listeners added through BluetoothStateChanged receive every new
                                 // state with the original sender, before any connection-loss
                                 // handling below.
                                 _bleWeakEventManager.RaiseEvent(s!, e, nameof(BluetoothStateChanged));

                                 // TurningOff, On, TurningOn and the other states stop here, so
                                 // only the final Off state clears the connection.
                                 if(e.NewState != BluetoothState.Off) return;
                                 
                                 // The callback raises DeviceConnectionLost only when a device was
                                 // still held, because InnerDeviceConnectionLost returns before
                                 // invoking it otherwise.
                                 await InnerDeviceConnectionLost(() => { _weakEventManager.RaiseEvent(s!, nameof(DeviceConnectionLost)); });
                             };

        // The adapter's own link-loss event uses the same path. When Bluetooth turns off, both
        // this event and the Off state may arrive, and only the first one finds a device to clear.
        _adapter.DeviceConnectionLost += async (o, args) =>
                                         {
                                             await InnerDeviceConnectionLost(() => { _weakEventManager.RaiseEvent(o!, nameof(DeviceConnectionLost)); });
                                         };

        // Registers on the message bus during construction, so DeviceOta and DeviceDisconnect are
        // handled as soon as the instance exists.
        SubscribeMessages();

        _bleWeakEventManager = bleWeakEventManager;
        _weakEventManager = weakEventManager;
        _bleCompatibilityService = bleCompatibilityService;
        _wallboxCommandsCompatibilityService = wallboxCommandsCompatibilityService;
        _loggerFactory = loggerFactory;
        _logger = logger;
    }

    /// <summary>
    /// Handles both an adapter-reported link loss and Bluetooth being switched off. Only the first
    /// caller gets past the lock. Later calls find _connectedDevice already null and return, so the
    /// lost event is raised at most once per connection.
    /// </summary>
    private async Task InnerDeviceConnectionLost(Action? del)
    {
        // The null check and the reset happen under one lock, so two loss notifications racing
        // each other cannot both continue past this point.
        lock (_lock)
        {
            if (_connectedDevice == null) return;
            _connectedDevice = null;
        }
        
        // State is cleared before the callback runs, so subscribers that query the service already
        // see it as disconnected.
        _discoveredDevices.Clear();
        // The serial is copied before it is blanked because both the FwInstalled message and the
        // reconnect scan need it after the reset.
        var oldConnectedDevice = _connectedDeviceSerialNumber;
        _connectedDeviceSerialNumber = "";
        
        // Subscribers run before DisconnectAsync. At this point _connectedDevice is already null
        // and the serial is the empty string.
        del?.Invoke();

        // After a firmware install the charger restarts and drops the link. That expected loss is
        // turned into FwInstalled and a reconnect instead of an ordinary disconnect.
        if (!IsWaitingForInstallFw)
        {
            // _connectedDevice is already null here, so DisconnectAsync skips the adapter call and
            // only sends DeviceDisconnected to the bus.
            await DisconnectAsync();
        }
        else
        {
            // The flag is reset first so that a second link loss during the reconnect is handled
            // as a normal disconnect.
            IsWaitingForInstallFw = false;

            // The payload is the serial of the charger that restarted, for example "123" if "123"
            // was connected when the link dropped.
            SendMessage(BleMessages.FwInstalled, oldConnectedDevice);

            // Waits 15000 ms (15 s) before scanning so the charger has time to restart and
            // advertise again.
            await Task.Delay(15000);
            
            // The source is disposed at the end of the method, after the scan it feeds has
            // finished.
            using var ctsScanning = new CancellationTokenSource();
            // The serial is read before it is cleared above, so it still names the charger that
            // was updated. The scan runs with a token that is never cancelled, so it ends only by
            // the adapter scan timeout.
            await ScanAsync(ConnectBleRequest.FromSerialNumber(oldConnectedDevice!), ctsScanning.Token);
        }
    }
    
    /// <summary>
    /// Entry point for connecting to a charger by serial. If that charger is already connected, it
    /// only repeats DeviceConnected. If a different charger is connected, that one is dropped
    /// first.
    /// </summary>
    public async Task ScanAsync(ConnectBleRequest connectBleRequest, CancellationToken token)
    {
        try
        {
            // Returning here skips scanning and the firmware check entirely, even when the request
            // asks for CheckFw.
            if (IsConnectedTo(connectBleRequest.SerialNumber))
            {
                SendMessage(BleMessages.DeviceConnected, connectBleRequest.SerialNumber);
                return;
            }
            
            // InnerDisconnect is used instead of DisconnectAsync, so no DeviceDisconnected message
            // goes out for the charger being replaced before the new attempt starts.
            if (!string.IsNullOrEmpty(GetConnectedDeviceSerialNumber()))
            {
                await InnerDisconnect();
            }

            _discoveredDevices?.Clear();

            // A known device is first reconnected directly by its stored BLE id. A false result
            // falls through to a full scan, so a stale id costs one failed attempt rather than a
            // failed connection.
            if (connectBleRequest.IsKnownDevice)
            {
                // ScanAndConnectToDevice sets the same value again if the direct attempt fails.
                _serialToConnect = connectBleRequest.SerialNumber;
                // When the adapter returns no device, ConnectToKnownDevice has already sent
                // DeviceNotDetectedDuringConnection and DeviceDisconnected before the scan below
                // starts, so listeners can see those messages ahead of a later DeviceConnected.
                var device = await ConnectToKnownDevice(connectBleRequest, connectBleRequest.BleDeviceId, token);
                if (device)
                    return;
            }

            // Used when the request has no known id or the direct attempt returned false. The scan
            // path reports its own not-found case and does not throw for it.
            await ScanAndConnectToDevice(connectBleRequest, token);
        }
        catch (Exception e)
        {
            // The catch detaches the three scan handlers, because an exception thrown mid-scan
            // skips the detach steps inside ScanAndConnectToDevice.
            try
            {
                _adapter.DeviceDiscovered -= OnAdapterOnDeviceDiscovered;
                _adapter.DeviceAdvertised -= OnAdapterOnDeviceDiscovered;
                _adapter.ScanTimeoutElapsed -= OnAdapterOnScanTimeoutElapsed;

                // DisconnectAsync sends DeviceDisconnected, or its own Error, before the original
                // error text is sent on the next line.
                await DisconnectAsync();
                SendErrorMessage(e.Message);
            }
            catch (Exception internalException)
            {
                // If cleanup itself throws, the original exception's message is still the one
                // reported, and the cleanup exception is not logged.
                SendErrorMessage(e.Message);
            }
            finally
            {
                // Runs on both branches, so the original exception is logged whether or not
                // cleanup succeeded.
                _logger.LogError("{@Exception}", e);
            }
        }
    }

    /// <summary>
    /// Scans with a name filter for the requested serial, connects to the matching device, and
    /// records the BLE id and connection time on the stored wallbox. The discovered and advertised
    /// events share one handler.
    /// </summary>
    private async Task ScanAndConnectToDevice(ConnectBleRequest connectBleRequest, CancellationToken token)
    {
        // One handler serves both discovery and advertisement events. The same device can
        // therefore be added twice, which is harmless because lookups take the first match.
        _adapter.DeviceDiscovered += OnAdapterOnDeviceDiscovered;
        _adapter.DeviceAdvertised += OnAdapterOnDeviceDiscovered;
        // Removed by the handler itself when the timeout fires, and removed again below once
        // scanning returns.
        _adapter.ScanTimeoutElapsed += OnAdapterOnScanTimeoutElapsed;

        // The advertised name must be exactly "PrilalinBox_" followed by the serial. For example,
        // serial 123 gives "PrilalinBox_123". The same string is matched again below and in the
        // discovery handler.
        var filterOptions = new ScanFilterOptions() { DeviceNames = [$"PrilalinBox_{connectBleRequest.SerialNumber}"] };

        // The discovery handler reads this to recognise the exact target, so it has to be set
        // before scanning starts.
        _serialToConnect = connectBleRequest.SerialNumber;

        // Scanning, stopping and connecting are all run on the main thread.
        await _mainThread.InvokeOnMainThreadAsync(async () =>
                                                  {
                                                      // This returns when the scan ends, either through
                                                      // the 5000 ms ScanTimeout set in the constructor or
                                                      // through the stop call in the discovery handler.
                                                      await _adapter.StartScanningForDevicesAsync(filterOptions, token: token);
                                                  });

        // The scan can also end through the early stop in the discovery handler, in which case the
        // timeout handler may still be attached, so it is removed here as well.
        _adapter.ScanTimeoutElapsed -= OnAdapterOnScanTimeoutElapsed;

        // An empty list and a list without the exact name both report
        // DeviceNotDetectedDuringConnection and disconnect.
        if (!_discoveredDevices.Any())
        {
            ClearAdapterForConnectionFailure();
            SendMessage(BleMessages.DeviceNotDetectedDuringConnection);
            await DisconnectAsync();
            return;
        }

        // The list can hold other chargers that share the prefix. Only an exact, case-sensitive
        // name match is accepted, so for serial "123" the names "PrilalinBox_1234" and
        // "prilalinbox_123" are both skipped.
        var device = _discoveredDevices.FirstOrDefault(s => s.Name == $"PrilalinBox_{connectBleRequest.SerialNumber}");

        if (device == null)
        {
            ClearAdapterForConnectionFailure();
            SendMessage(BleMessages.DeviceNotDetectedDuringConnection);
            await DisconnectAsync();
            return;
        }

        // The stop call completes on the main thread before the separate connect call is queued.
        await _mainThread.InvokeOnMainThreadAsync(async () => { await _adapter.StopScanningForDevicesAsync(); });

        await _mainThread.InvokeOnMainThreadAsync(async () =>
                                                  {
                                                      // ConnectParameters(false, true) turns the
                                                      // background auto-connect mode off and forces the
                                                      // BLE transport. The request's token can cancel the
                                                      // connect.
                                                      await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(false, true), token);
                                                  });

        // The device is stored before the repository update. If that update throws, the service
        // already treats the device as connected while the serial is still unset.
        _connectedDevice = device;
        // The lookup happens after the device field is set, so a repository exception leaves a
        // connected device with no recorded serial, which IsConnectedTo reports as not connected.
        var wallbox = await _wallboxRepository.GetFromSerialNumberAsync(connectBleRequest.SerialNumber);

        // A charger with no stored wallbox still connects; it just gets no stored id or date.
        if (wallbox != null)
        {
            // Stored as the Guid's default hyphenated text, and the connection time is recorded in
            // UTC.
            wallbox.BleDeviceId = device.Id.ToString();
            wallbox.ConnectionDate = DateTime.UtcNow;

            await _wallboxRepository.UpdateAsync(wallbox);
        }

        // The serial is set only after the connection and the repository update succeed.
        // GetConnectedDeviceSerialNumber returns it only while _connectedDevice is set.
        _connectedDeviceSerialNumber = connectBleRequest.SerialNumber;

        _logger.LogDebug($"Connected to device {device.Name}");

        // With CheckFw set, FwCheckAsync sends exactly one of NeedFwInstallation or
        // DeviceConnected. Without it, DeviceConnected is sent directly.
        if (connectBleRequest.CheckFw)
        {
            await FwCheckAsync(connectBleRequest.SerialNumber);
        }
        else
        {
            SendMessage(BleMessages.DeviceConnected, connectBleRequest.SerialNumber);
        }

        // Detached only at the end of a successful connect. Every failure path above detaches them
        // through ClearAdapterForConnectionFailure instead.
        _adapter.DeviceDiscovered -= OnAdapterOnDeviceDiscovered;
        _adapter.DeviceAdvertised -= OnAdapterOnDeviceDiscovered;
    }

    /// <summary>
    /// Returns true only when the device connected and a status message was sent. Every exception
    /// is logged and turned into false so the caller can fall back to scanning.
    /// </summary>
    private async Task<bool> ConnectToKnownDevice(ConnectBleRequest connectBleRequest,
                                                  Guid bleDeviceId,
                                                  CancellationToken token)
    {
        try
        {
            IDevice? device = null;

            // Connects straight to the stored id without scanning or checking the advertised name,
            // and records whatever serial the request carries.
            device = await _adapter.ConnectToKnownDeviceAsync(bleDeviceId, new ConnectParameters(false, true), token);

            if (device is null)
            {
                // This path reports not-detected and disconnects itself, and the caller then also
                // scans.
                SendMessage(BleMessages.DeviceNotDetectedDuringConnection);
                await DisconnectAsync();
                return false;
            }

            // Unlike the scan path, the device and the serial are recorded together before any
            // further step, and no repository update is made.
            _connectedDevice = device;
            _connectedDeviceSerialNumber = connectBleRequest.SerialNumber;

            _logger.LogDebug($"Connected to device {device.Name}");

            if (connectBleRequest.CheckFw)
                await FwCheckAsync(connectBleRequest.SerialNumber);
            else
                SendMessage(BleMessages.DeviceConnected, connectBleRequest.SerialNumber);

            // True even when the firmware check reported NeedFwInstallation, because the device is
            // connected in both cases.
            return true;
        }
        catch (Exception e)
        {
            // Any exception, including one from GetServicesAsync inside the firmware check after
            // the device was recorded, becomes false, and ScanAsync then goes on to scan.
            _logger.LogError("{@Exception}", e);
            return false;
        }
    }

    /// <summary>
    /// Checks whether the connected device exposes the configuration service. If it does not, the
    /// app is told that firmware must be installed instead of reporting the device as connected.
    /// </summary>
    public async Task FwCheckAsync(string serialNumber)
    {
        // Requires a connected device. The null-forgiving operator means a call after disconnect
        // throws a null reference exception to the caller.
        var services = await _connectedDevice!.GetServicesAsync();
        
        // SingleOrDefault throws if the service id appears more than once, and that exception
        // propagates to the caller.
        if (services.SingleOrDefault(s => s.Id == BaseAction.GetConfigurationBleServiceId()) is null)
        {
            // Reports the serial the caller passed in, not the stored field. No DeviceConnected
            // follows in this case.
            SendMessage(BleMessages.NeedFwInstallation, serialNumber);
            return;
        }
        
        SendMessage(BleMessages.DeviceConnected, serialNumber);
    }

    /// <summary>
    /// Runs once per scan because it unsubscribes itself. The discovery handlers are cleared only
    /// when nothing was found. A successful scan unhooks them after connecting.
    /// </summary>
    private void OnAdapterOnScanTimeoutElapsed(object? sender, EventArgs args)
    {
        // Runs when the 5000 ms scan timeout set in the constructor elapses without an early stop.
        _adapter.ScanTimeoutElapsed -= OnAdapterOnScanTimeoutElapsed;

        // When something was found, the list and handlers are left in place so
        // ScanAndConnectToDevice can inspect them after its scan call returns.
        if (!_discoveredDevices.Any())
        {
            ClearAdapterForConnectionFailure();
        }
    }

    /// <summary>
    /// Subscribers are stored in the injected manager, and InnerDeviceConnectionLost raises the
    /// event through that same manager.
    /// </summary>
    public event EventHandler DeviceConnectionLost
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Async void because it is an event handler. All errors are caught here, since an exception
    /// escaping it could not be awaited by anyone.
    /// </summary>
    private async void OnAdapterOnDeviceDiscovered(object? s, DeviceEventArgs a)
    {
        try
        {
            // A device without a name, or whose name does not start with the wallbox prefix, is
            // ignored and never added to the list.
            if (!(a.Device?.Name?.StartsWith("PrilalinBox_") ?? false))
                return;

            // The same device can be added several times, because advertised and discovered events
            // both land here. Lookups use FirstOrDefault, so duplicates do not matter.
            _discoveredDevices.Add(a.Device!);

            // Logged for every prefixed device, not only the target, so the log shows each nearby
            // charger seen during the scan.
            _logger.LogDebug("found " + a.Device!.Name);

            // Stops scanning early once the exact target name is seen, so the awaited scan returns
            // before the 5000 ms timeout.
            if (!string.IsNullOrWhiteSpace(_serialToConnect) && a.Device.Name == $"PrilalinBox_{_serialToConnect}")
            {
                // The stop makes the awaited StartScanningForDevicesAsync in
                // ScanAndConnectToDevice return, which then reads the list this handler filled.
                await _adapter.StopScanningForDevicesAsync();
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(OnAdapterOnDeviceDiscovered), e);
            // Errors from this handler reach the app only through the bus, because no caller
            // awaits an async void method.
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Clears discovered devices and discovery handlers without disconnecting. Callers disconnect
    /// separately when needed.
    /// </summary>
    private void ClearAdapterForConnectionFailure()
    {
        // Leaves ScanTimeoutElapsed attached. That handler detaches itself, and
        // ScanAndConnectToDevice also removes it after the scan returns.
        _discoveredDevices.Clear();
        _adapter.DeviceDiscovered -= OnAdapterOnDeviceDiscovered;
        _adapter.DeviceAdvertised -= OnAdapterOnDeviceDiscovered;
    }

    /// <summary>
    /// State changes from the constructor's StateChanged handler are raised through this manager
    /// with the plugin's event arguments.
    /// </summary>
    public event EventHandler<BluetoothStateChangedArgs> BluetoothStateChanged
    {
        add => _bleWeakEventManager.AddEventHandler(value);
        remove => _bleWeakEventManager.RemoveEventHandler(value);
    }


    /// <summary>
    /// Always ends with DeviceDisconnected, even when nothing was connected, so listeners can rely
    /// on getting one reply. Errors are reported instead of thrown.
    /// </summary>
    public async Task DisconnectAsync()
    {
        try
        {
            // No adapter call is made when nothing is held. The message still goes out so that a
            // DeviceDisconnect request always gets an answer.
            if (_connectedDevice is null)
            {
                _logger.LogDebug($"DisconnectAsync device already disconnected");
                SendMessage(BleMessages.DeviceDisconnected);
                return;
            }

            // If InnerDisconnect throws, the catch below sends Error instead of
            // DeviceDisconnected.
            await InnerDisconnect();

            SendMessage(BleMessages.DeviceDisconnected);
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// The adapter disconnect runs on the main thread before the local state is reset. If it
    /// throws, the device and serial stay recorded.
    /// </summary>
    private async Task InnerDisconnect()
    {
        // ScanAsync also calls this method directly, and only when a non-empty serial is recorded,
        // which implies a held device.
        _logger.LogDebug($"InnerDisconnect try to disconnect device {_connectedDevice}");
        
        // The disconnect runs on the main thread, like the connect, and the fields below are reset
        // only after it completes.
        await _mainThread.InvokeOnMainThreadAsync(async () => { await _adapter.DisconnectDeviceAsync(_connectedDevice); });

        // Both fields are reset together: the device to null and the serial to the empty string,
        // which GetConnectedDeviceSerialNumber then turns into null.
        _connectedDevice = null;
        _connectedDeviceSerialNumber = "";

        // Detaching the discovery handlers here stops a scan left running from a previous attempt
        // from refilling the list after the disconnect.
        _discoveredDevices.Clear();
        _adapter.DeviceDiscovered -= OnAdapterOnDeviceDiscovered;
        _adapter.DeviceAdvertised -= OnAdapterOnDeviceDiscovered;

        // Drops any partial response bytes so a half-received frame is not joined to the next
        // connection's data.
        _decoder.ClearBuffer();
        
        // _connectedDevice is already null at this point, so the log shows no device.
        _logger.LogDebug($"InnerDisconnect device {_connectedDevice} disconnected succesfully");
    }

    /// <summary>
    /// Every request method below follows the same pattern. It creates an action bound to the
    /// current device, initialises it, starts its service, and writes the encoded request. Each
    /// method assumes a device is connected, because the null-forgiving operator is used on it. The
    /// charger's reply is handled by the action, not here.
    /// </summary>
    public async Task ReadServerLinkAsync()
    {
        // The action is built outside the try block, so an exception from its constructor reaches
        // the caller. After a disconnect, the serial passed in is the empty string.
        var action = new ReadServerLink(_connectedDevice!, _sender, _connectedDeviceSerialNumber!, _mainThread, _loggerFactory.CreateLogger<ReadServerLink>());

        try
        {
            _logger.LogDebug("Reading server link chunk");
            await action.InitAsync();

            await action.StartServiceAsync();
            
            // A single parameter id is written in one piece without chunking, unlike the
            // multi-parameter read in ReadParametersAsync.
            ParameterName[] parameters = [ParameterName.ServerLink];
            // A failed write stops the service and reports BleErrorWriteCharacteristic. An
            // exception instead only stops the action's events.
            if (!await action.WriteAsync(_encoder.GetParametersRequest(parameters)))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());
                
                _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.GetParametersRequest), parameters);
            }
        }
        catch (Exception e)
        {
            // This catch only logs and stops events, so the app gets no Error message when this
            // read throws, unlike the other request methods.
            _logger.LogError("{@Method} {@Exception}", nameof(ReadServerLink), e);
            action.StopEvents();
        }
    }

    public async Task ReadFwVersionAsync()
    {
        // This action also receives the service itself and the connected serial, while the basic
        // version read below gets neither.
        var action = new ReadFirmwareVersion(_connectedDevice!, _sender, this, _connectedDeviceSerialNumber!, _mainThread, _loggerFactory.CreateLogger<ReadFirmwareVersion>());

        try
        {
            _logger.LogDebug("Reading Fw version chunk");
            await action.InitAsync();
            await action.StartServiceAsync();

            // The full version request is written in one piece. A false result stops the service
            // and reports the write error, while an exception only reaches the catch.
            if (!await action.WriteAsync(_encoder.GetFullVersionRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetFullVersionRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadFwVersionAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadFwVersionBasicAsync()
    {
        // Built without the serial or the service, so this action can only use the device, the bus
        // and the main thread.
        var action = new ReadFirmwareBasicVersion(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ReadFirmwareBasicVersion>());

        try
        {
            // Init runs before the debug line here, the reverse of ReadServerLinkAsync, which
            // changes only the log order.
            await action.InitAsync();
            _logger.LogDebug("Reading Fw version chunk");
            await action.StartServiceAsync();

            if (!await action.WriteAsync(_encoder.GetVersionRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());
                
                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetVersionRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadFwVersionBasicAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Asks the compatibility service which parameters this firmware pair can read. esp and stm are
    /// the two firmware versions, and the device profile is derived from the serial.
    /// </summary>
    public async Task ReadParametersAsync(string esp, string stm, ParametersSettings? settings = null)
    {
        // The optional settings go to both the action and the compatibility service, so the action
        // interprets replies with the same settings that chose the parameter ids.
        var action = new ReadParameters(_connectedDevice!, _sender, this, _connectedDeviceSerialNumber!, _mainThread,  _loggerFactory.CreateLogger<ReadParameters>(), settings);
        try
        {
            _logger.LogDebug("Reading parameters chunk");
            
            await action.InitAsync();
            await action.StartServiceAsync();
            // The service is started before this lookup, so an exception here reaches the catch
            // with the service running and only StopEvents called. The Urban flag comes from the
            // serial through IsUrban.
            var parameters = await _bleCompatibilityService.GetMassiveReadableParameters(new OtaDto()
                                                                                         {
                                                                                             DeviceProfile = DeviceProfileHelper.GetNameBySerialNumber(_connectedDeviceSerialNumber),
                                                                                             VersionEsp = esp,
                                                                                             VersionStm = stm,
                                                                                         }, _connectedDeviceSerialNumber!.IsUrban(), settings);
            // A list of many parameters can be longer than 20 bytes, so it is split into
            // NewProtocolSendMtu chunks and written in order.
            var chunks = _encoder.GetParametersRequest(parameters.ToArray()).ToChunk(NewProtocolSendMtu);
            
            // A failed chunk does not end the loop, so later chunks are still attempted after the
            // service is stopped.
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Parameters}", nameof(VelleVoEncoder.GetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadParametersAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadOcppAsync()
    {
        // The debug line is written before the try, so it is logged even if Init throws.
        var action = new ReadOcppState(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ReadOcppState>());
        _logger.LogDebug("Reading ocpp state");
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // The OCPP state request takes no arguments and is written in a single call.
            if (!await action.WriteAsync(_encoder.GetOCPPStateRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetOCPPStateRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadOcppAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetSDModeConfigAsync(NetworkWallboxDto netwb)
    {
        // The network wallbox goes only to the action. The request built below takes no arguments,
        // so the reply is matched against netwb by the action.
        var action = new GetSDModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetSDModeConfig>());
        try
        {
            _logger.LogDebug("Reading SDModeConfig chunk");
            await action.InitAsync();
            
            await action.StartServiceAsync();
            // Standalone dynamic mode configuration read, written in one piece.
            var getSDModeRequest = _encoder.GetStandaloneDynamicModeConfigRequest();
            if (!await action.WriteAsync(getSDModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());
                
                _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.GetStandaloneDynamicModeConfigRequest), getSDModeRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetSDModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetSModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Same shape as the standalone dynamic read, but for the slave mode configuration.
        var action = new GetSModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetSModeConfig>());
        try
        {
            _logger.LogDebug("Reading SModeConfig chunk");
            await action.InitAsync();
            
            await action.StartServiceAsync();
            // The slave mode request takes no arguments. The V2 encoder variant is used only for
            // the write in InnerSetSModeConfigAsync.
            var getSModeRequest = _encoder.GetSlaveModeConfigRequest();
            if (!await action.WriteAsync(getSModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.GetSlaveModeConfigRequest), getSModeRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetSModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetMModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Reads the master mode configuration into the action bound to netwb.
        var action = new GetMModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetMModeConfig>());
        try
        {
            _logger.LogDebug("Reading MModeConfig chunk");
            await action.InitAsync();
            
            await action.StartServiceAsync();
            // The V2 request is used for reading, matching the V2 encoder used when writing master
            // mode in InnerSetMModeConfigAsync.
            var getMModeRequest = _encoder.GetMasterModeConfigV2Request();
            if (!await action.WriteAsync(getMModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.GetMasterModeConfigV2Request), getMModeRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetMModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetSSModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Reads the standalone static mode configuration for the given network wallbox.
        var action = new GetSSModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetSSModeConfig>());
        try
        {
            _logger.LogDebug("Reading SSModeConfig chunk");
            await action.InitAsync();
            
            await action.StartServiceAsync();
            // Argument-free request, written in one piece. A false write result stops the service
            // before the error is sent.
            var getSSModeRequest = _encoder.GetStandaloneStaticModeConfigRequest();
            if (!await action.WriteAsync(getSSModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Request}",nameof(VelleVoEncoder.GetStandaloneStaticModeConfigRequest), getSSModeRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetSSModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetSCModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Reads the self-consumption mode configuration.
        var action = new GetSCModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetSCModeConfig>());
        try
        {
            _logger.LogDebug("Reading SCModeConfig chunk");
            await action.InitAsync();
            
            await action.StartServiceAsync();
            // Like the other mode reads, the request is logged in full when the write fails.
            var getSCModeRequest = _encoder.GetSelfConsumptionModeConfigRequest();
            if (!await action.WriteAsync(getSCModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Request}",nameof(VelleVoEncoder.GetSelfConsumptionModeConfigRequest), getSCModeRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetSCModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadLastChargeSessionStartTimeAsync(string userId)
    {
        // The user id goes both into the action and into the request, and the action also receives
        // the service itself.
        var action = new ReadLastChargeSessionStartTime(_connectedDevice!, _sender, this, userId, _mainThread, _loggerFactory.CreateLogger<ReadLastChargeSessionStartTime>());
        try
        {
            _logger.LogDebug("Reading last charge session start time chunk");
            await action.InitAsync();
            await action.StartServiceAsync();
            
            // The request embeds the user id, so its length follows the id, and it is split into
            // 20-byte writes. A failed piece does not end the loop.
            var chunks = _encoder.GetChargeSessionStartTimeRequest(userId).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetChargeSessionStartTimeRequest));
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadLastChargeSessionStartTimeAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadLastChargeSessionInstDataAsync(ChargeSessionDto chargeSessionDto)
    {
        // The whole session object goes to the action, while only its UserId is encoded into the
        // request.
        var action = new ReadLastChargeSessionInstData(_connectedDevice!, _sender, chargeSessionDto, _mainThread, _loggerFactory.CreateLogger<ReadLastChargeSessionInstData>());
        try
        {
            _logger.LogDebug("Reading last charge session start time chunk");
            await action.InitAsync();
            await action.StartServiceAsync();

            // Chunked the same way as the start-time read. A failed piece stops the service, but
            // the later pieces are still attempted.
            var chunks = _encoder.GetChargeSessionInstDataRequest(chargeSessionDto.UserId).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetChargeSessionInstDataRequest));
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadLastChargeSessionInstDataAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteThingsboardToken(string tbToken)
    {
        var action = new WriteTbToken(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteTbToken>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing tbToken parameter");

            // A single String parameter whose length follows the token. For example, an encoded
            // request of 30 bytes goes out as writes of 20 and 10 bytes.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.ThingsboardToken, Type = VariantTypes.String, Data = tbToken },
                             }.ToArray();

            // The parameter list is built between InitAsync and StartServiceAsync, so a failure
            // while building it leaves the service unstarted.
            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    // The log names only the parameter id, so the token value is not written to
                    // the log.
                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), ParameterName.ThingsboardToken);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteThingsboardToken), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteServerLink(string serverLink)
    {
        var action = new WriteServerLink(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteServerLink>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing server link parameter");

            // Same single-String pattern as the token write, for the server link parameter.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.ServerLink, Type = VariantTypes.String, Data = serverLink },
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    // Unlike the token write, the whole parameter array, including the link text,
                    // is logged when a write fails.
                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteServerLink), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteExternallyManagedMode(ExternallyManagedMode externallyManagedMode)
    {
        // Writes one U8 parameter taken from the enum value.
        var action = new WriteExternallyManagedMode(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteExternallyManagedMode>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing externally managed mode parameter");

            var parameters = new List<GetParametersResponse.ParameterItem>()
            {
                new()
                {
                    // The enum is cast to a byte without a range check, so in the default
                    // unchecked context a value of 257 would be sent as 1.
                    Parameter = ParameterName.ExternallyManagedMode, Type = VariantTypes.U8,
                    Data = (byte)externallyManagedMode
                }
            }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteExternallyManagedMode), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadDayAccessTimeSlotsAsync(DayOfWeek day)
    {
        // The debug line runs before the try. The day is given to both the action and the request.
        var action = new ReadDayAccessTimeSlots(_connectedDevice!, _sender, day, _mainThread, _loggerFactory.CreateLogger<ReadDayAccessTimeSlots>());

        _logger.LogDebug("Read day access time slots");

        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();
            // The request for one day is split into 20-byte writes in order.
            var chunks = _encoder.GetDayAccessTimeSlotsRequest(day).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetDayAccessTimeSlotsRequest));
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadDayAccessTimeSlotsAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadEvseStateAsync()
    {
        // The action receives the connected serial with the null-forgiving operator, which is the
        // empty string after a disconnect.
        var action = new ReadEVSEState(_connectedDevice!, _sender, _connectedDeviceSerialNumber!, _mainThread, _loggerFactory.CreateLogger<ReadEVSEState>());

        _logger.LogDebug("Reading Evse state");

        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // Short state request, written in a single call.
            if (!await action.WriteAsync(_encoder.GetEVSEStateRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetEVSEStateRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadEvseStateAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadEvseVerboseStateAsync()
    {
        // Verbose variant of the EVSE state read, with the same serial and single-write handling.
        var action = new ReadEVSEStateVerbose(_connectedDevice!, _sender, _connectedDeviceSerialNumber!, _mainThread, _loggerFactory.CreateLogger<ReadEVSEStateVerbose>());

        _logger.LogDebug("Reading Evse state verbose");

        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            // Only the encoder call differs from ReadEvseStateAsync.
            if (!await action.WriteAsync(_encoder.GetEVSEVerboseStateRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetEVSEVerboseStateRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadEvseVerboseStateAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadWifiStateAsync()
    {
        // The Wi-Fi state read takes no parameters and no serial.
        var action = new ReadWifiState(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ReadWifiState>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Reading Wifi state");
            await action.StartServiceAsync();

            // A single write. The reply is handled inside the ReadWifiState action.
            if (!await action.WriteAsync(_encoder.GetWifiStateRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetWifiStateRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadWifiStateAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ScanWifiAsync()
    {
        // Asks the charger to start its own Wi-Fi scan. This is separate from the phone-side BLE
        // scan in ScanAndConnectToDevice.
        var action = new ScanWifi(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ScanWifi>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Scanning Wifi");
            await action.StartServiceAsync();

            // The write only starts the scan on the charger, and what comes back afterwards is
            // handled by the action.
            if (!await action.WriteAsync(_encoder.StartWiFiScanRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.StartWiFiScanRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ScanWifiAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadCtBoxInfoAsync()
    {
        // The CT box information is read with the supply grid current request.
        var action = new ReadCtBoxInfo(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ReadCtBoxInfo>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Reading CtBoxInfo");
            await action.StartServiceAsync();

            // Written in one piece. A false result stops the service before reporting.
            if (!await action.WriteAsync(_encoder.GetSupplyGridCurrentRequest()))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetSupplyGridCurrentRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadCtBoxInfoAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task ReadNetworkDeviceStateAsync(NetworkDeviceId networkDeviceId)
    {
        // The network device id is not given to the action; it only goes into the request below.
        var action = new ReadNetworkDeviceState(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<ReadNetworkDeviceState>());

        _logger.LogDebug("Reading Network Device state");

        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // The id is encoded into a single write without chunking.
            if (!await action.WriteAsync(_encoder.GetNetworkDeviceStateRequest(networkDeviceId)))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.GetNetworkDeviceStateRequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(ReadNetworkDeviceStateAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerGetLMSModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Reads the local master static mode configuration into the action bound to netwb.
        var action = new GetLMSModeConfig(_connectedDevice!, _sender, netwb, _mainThread, _loggerFactory.CreateLogger<GetSCModeConfig>());
        try
        {
            _logger.LogDebug("Reading GetLMSModeConfig chunk");
            await action.InitAsync();
            await action.StartServiceAsync();
            // An argument-free request written in one piece, like the other mode configuration
            // reads.
            var getLMSModeConfigRequest = _encoder.GetLocalMasterStaticModeConfigRequest();
            if (!await action.WriteAsync(getLMSModeConfigRequest))
            {
                await action.StopServiceAsync();
                
                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.GetLocalMasterStaticModeConfigRequest), getLMSModeConfigRequest);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetLMSModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Resumes a charging session. force and sessionId are passed straight into the request.
    /// </summary>
    public async Task PlayAsync(string userId, bool force, long sessionId)
    {
        // Uses its own Play action. The request fields come straight from the arguments.
        var action = new Play(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<Play>());

        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            // ForceOperation, UserId and SessionId are copied straight from the arguments, with no
            // check on them.
            var request = new ResumeChargingSessionRequest { ForceOperation = force, UserId = userId, SessionId = sessionId, };

            var chunks = _encoder.ResumeChargingSessionRequest(request).ToChunk(NewProtocolSendMtu);
            // Unlike StopAsync, a failed piece does not break the loop, so the remaining pieces of
            // the resume request are still written after the service stops.
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.ResumeChargingSessionRequest), request);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(PlayAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Suspends a charging session. The first failed chunk breaks the loop, so no further chunks go
    /// out after the service stops.
    /// </summary>
    public async Task StopAsync(string userId, bool force, long sessionId)
    {
        // Uses the Stop action with the suspend request. The fields are filled the same way as in
        // PlayAsync.
        var action = new Stop(_connectedDevice!, _sender, _mainThread,_loggerFactory.CreateLogger<Stop>());

        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            // Same three fields as the resume request, copied from the arguments.
            var request = new SuspendChargingSessionRequest { ForceOperation = force, UserId = userId, SessionId = sessionId, };

            var chunks = _encoder.SuspendChargingSessionRequest(request).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Request}", nameof(VelleVoEncoder.SuspendChargingSessionRequest), request);

                    // Leaving the loop here means no later piece of a partly sent suspend request
                    // is written.
                    break;
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(StopAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteTimestampWithOffsetAsync()
    {
        // This action receives the connected serial, which is the empty string after a disconnect.
        var action = new WriteTimestampWithOffset(_connectedDevice!, _sender,_connectedDeviceSerialNumber!, _mainThread, _loggerFactory.CreateLogger<WriteTimestampWithOffset>());

        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            // The current UTC time is read at the moment the request is encoded, so any delay
            // before the write shifts what the charger receives.
            if (!await action.WriteAsync(_encoder.SetTimestampWithOffset(DateTime.UtcNow)))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.SetTimestampWithOffset));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteTimestampWithOffsetAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Sets ComingFromStandalone to false on the caller's object before writing. The change stays
    /// visible to the caller.
    /// </summary>
    public async Task InnerWriteAreraAsync(NetworkWallboxDto netwb)
    {
        // Changed before the action is created, so the action sees the false value too.
        netwb.ComingFromStandalone = false;

        // Built without a custom message, unlike InnerChangeOperatingModeAsync, which passes
        // OperatingModeChanged to the same action type.
        var action = new WriteParameters(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<WriteParameters>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing parameters");

            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new()
                                 {
                                     // A single Bool parameter taken from the stored wallbox
                                     // attribute. A null Wallbox or WallboxAttribute throws and
                                     // reaches the catch.
                                     Parameter = ParameterName.Arera, Type = VariantTypes.Bool,
                                     Data = netwb.Wallbox.WallboxAttribute.Arera
                                 }
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerWriteAreraAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// TurningOn counts as on, so callers may proceed before the adapter is fully ready.
    /// </summary>
    public bool IsBluetoothStateOn()
    {
        // Unknown, Unavailable, Unauthorized, TurningOff and Off all give false.
        var st = _ble.State;
        return st is BluetoothState.On or BluetoothState.TurningOn;
    }

    /// <summary>
    /// The set of parameters written comes from the compatibility service for this wallbox and
    /// settings. It is built after InitAsync and before the service starts.
    /// </summary>
    public async Task WriteParametersAsync(NetworkWallboxDto networkWallbox, ParametersSettings? settings = null)
    {
        // The settings are passed to the action by name and are also used below to choose the
        // parameters.
        var action = new WriteParameters(_connectedDevice!, _sender, this, networkWallbox, _mainThread, _loggerFactory.CreateLogger<WriteParameters>(), settings: settings);

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing parameters");

            // The returned set goes straight into SetParametersRequest. Its size decides how many
            // 20-byte writes are made.
            var parameters = await _bleCompatibilityService.GetMassiveWritableParameters(networkWallbox.Wallbox, settings);
            
            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteParametersAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Logs the encoded request as comma-separated hex bytes before sending. Aggregate throws on an
    /// empty array, and that exception is caught and reported.
    /// </summary>
    public async Task UnlockWithUserAsync(string userId)
    {
        // The debug line runs before the try. The user id is used only in the request.
        var action = new UnlockWithUser(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<UnlockWithUser>());

        _logger.LogDebug("Unlocking with user");

        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            var bytes = _encoder.TemporaryUnlockWithUserIdRequest(userId);
            // Each byte is formatted as two uppercase hex digits and joined with commas, so the
            // bytes 0x0A and 0xFF are logged as "0A,FF".
            _logger.LogDebug("{@Title} {@Bytes}", nameof(UnlockWithUserAsync), bytes.Select(x => x.ToString("X2")).Aggregate((x, y) => x + "," + y));

            // The same bytes that were just logged are split into 20-byte writes.
            var chunks = bytes.ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}", nameof(VelleVoEncoder.TemporaryUnlockWithUserIdRequest));

                    // Stops after the first failed chunk so that a partial unlock request is not
                    // continued.
                    break;
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(UnlockWithUserAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteDayAccessTimeSlotsAsync(DayAccessTimeSlotsConfigByDayDto config)
    {
        // The write action gets only the device, bus, main thread and logger. The day and slots go
        // into the request.
        var action = new WriteDayAccessTimeSlots( _connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteDayAccessTimeSlots>());

        _logger.LogDebug("Write day access time slots");

        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // The day and its slot list from the configuration are encoded together into one
            // request.
            var setDayAccessTimeSlotsRequest = _encoder.SetDayAccessTimeSlotsRequest(config.Day, config.AccessTimesSlotsConfig);

            // Split into 20-byte writes. A failed piece logs the whole configuration and does not
            // end the loop.
            var chunks = setDayAccessTimeSlotsRequest.ToChunk(NewProtocolSendMtu);
            
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetDayAccessTimeSlotsRequest), config);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteDayAccessTimeSlotsAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerSetSDModeConfigAsync(NetworkWallboxDto netwb)
    {
        // This action receives the service and netwb, like the other mode configuration writes.
        var action = new SetSDModeConfig(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<SetSDModeConfig>());
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // The response type is reused as the request payload, with three values copied from
            // the stored wallbox attributes.
            var sdModeConfig = new StandaloneDynamicModeConfigResponse
            {
                SupplyGrid3F = netwb.Wallbox.WallboxAttribute.SupplyGrid3F,
                SupplyGridMaxPower = netwb.Wallbox.WallboxAttribute.SupplyGridMaxPower,
                Photovoltaic = netwb.Wallbox.WallboxAttribute.Photovoltaic
            };
            var setSDModeRequest = _encoder.SetStandaloneDynamicModeConfigRequest(sdModeConfig);
            // A single write without chunking, even though this request carries a configuration.
            if (!await action.WriteAsync(setSDModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetStandaloneDynamicModeConfigRequest), sdModeConfig);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerSetSDModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Writes only the operating mode parameter. The action is built with OperatingModeChanged, so
    /// completion is reported under that message.
    /// </summary>
    public async Task InnerChangeOperatingModeAsync(NetworkWallboxDto netwb)
    {
        // Passing OperatingModeChanged makes this WriteParameters action report under that message
        // instead of its default.
        var action = new WriteParameters(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<WriteParameters>(), BleMessages.OperatingModeChanged);
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();


            // Unlike the other parameter writes, the parameter list is built after the service has
            // started.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new()
                                 {
                                     // The U8 value comes from GetOperatingMode, so an unlisted
                                     // mode goes out as 0.
                                     Parameter = ParameterName.OperationMode, Type = VariantTypes.U8,
                                     Data = GetOperatingMode(netwb.Wallbox.WallboxAttribute.OperationgMode)
                                 }
                             }.ToArray();
            
            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            _logger.LogDebug("requesting WriteParameters for ChangeOperatingMode via ble");
            foreach (var chunk in chunks)
            {
                // Success is logged for each piece, so a request of two pieces logs the done line
                // twice.
                if (await action.WriteAsync(chunk))
                {
                    _logger.LogDebug("request WriteParameters for ChangeOperatingMode via ble done");
                }
                else
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method} {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerChangeOperatingModeAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Maps the app's mode enum to the byte the charger expects, numbered as ReadParameters reads it
    /// (State0-State5). Any value not listed falls back to 0, the same byte as StandaloneStatic.
    /// </summary>
    private static byte GetOperatingMode(EVSEOperationgMode operationgMode)
    {
        byte operationMode;
        // For example, MasterMode gives 1 and LocalMasterStatic gives 5. No case produces 4.
        switch (operationgMode)
        {
            case EVSEOperationgMode.StandaloneDynamic:
                operationMode = 3;
                break;
            case EVSEOperationgMode.StandaloneStatic:
                operationMode = 0;
                break;
            case EVSEOperationgMode.MasterMode:
                operationMode = 1;
                break;
            case EVSEOperationgMode.SlaveMode:
                operationMode = 2;
                break;
            case EVSEOperationgMode.LocalMasterStatic:
                operationMode = 5;
                break;
            default:
                operationMode = 0;
                break;
        }

        return operationMode;
    }

    public async Task InnerSetSSModeConfigAsync(NetworkWallboxDto netwb)
    {
        // The standalone static configuration takes a single value from the wallbox attributes.
        var action = new SetSSModeConfig(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<SetSSModeConfig>());
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // SCCLimit is passed to the encoder as is, with no range check here.
            var requestParams = netwb.Wallbox.WallboxAttribute.SCCLimit;

            var setSSModeRequest = _encoder.SetStandaloneStaticModeConfigRequest(requestParams);
            if (!await action.WriteAsync(setSSModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetStandaloneStaticModeConfigRequest), requestParams);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerSetSSModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerSetSModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Writes the slave mode configuration with the V2 request built below.
        var action = new SetSModeConfig(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<SetSModeConfig>());
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // Phase ids are matched by enum name, not by number. A name with no match in
            // ACPhaseLineID falls back to L1, L2 and L3 in order.
            var acPhaseLineId1 = netwb.Wallbox.WallboxAttribute.AcPhaseLineId1.ToString();
            var acPhaseLineId2 = netwb.Wallbox.WallboxAttribute.AcPhaseLineId2.ToString();
            var acPhaseLineId3 = netwb.Wallbox.WallboxAttribute.AcPhaseLineId3.ToString();

            // Enum.TryParse is case-sensitive here and also accepts a numeric string, so an
            // attribute whose text is a number parses to that numeric value even without a named
            // member.
            bool id1Tryparse = Enum.TryParse(acPhaseLineId1, out VelleVoEncoder.ACPhaseLineID l1phase);
            bool id2Tryparse = Enum.TryParse(acPhaseLineId2, out VelleVoEncoder.ACPhaseLineID l2phase);
            bool id3Tryparse = Enum.TryParse(acPhaseLineId3, out VelleVoEncoder.ACPhaseLineID l3phase);

            // SlaveID is copied without checks. Each phase falls back to its own line when parsing
            // fails, for example a failed second value gives PhaseL2.
            var requestParams = new SlaveModeConfigResponse
            {
                SlaveID = netwb.Wallbox.WallboxAttribute.SlaveId,
                SupplyGridPhaseConnectedToEVSEL1 = id1Tryparse ? l1phase : VelleVoEncoder.ACPhaseLineID.PhaseL1,
                SupplyGridPhaseConnectedToEVSEL2 = id2Tryparse ? l2phase : VelleVoEncoder.ACPhaseLineID.PhaseL2,
                SupplyGridPhaseConnectedToEVSEL3 = id3Tryparse ? l3phase : VelleVoEncoder.ACPhaseLineID.PhaseL3
            };

            // The V2 slave request carries the slave id and the three phase mappings in one write.
            var setSModeRequest = _encoder.SetSlaveModeConfigV2Request(requestParams);
            if (!await action.WriteAsync(setSModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetSlaveModeConfigV2Request), requestParams);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerSetSModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerSetMModeConfigAsync(NetworkWallboxDto netwb)
    {
        // Writes the master mode configuration, combining values from the wallbox and from its
        // network.
        var action = new SetMModeConfig(_connectedDevice!, _sender, this, netwb, _mainThread, _loggerFactory.CreateLogger<SetMModeConfig>());
        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            var acPhaseLineId1Str = netwb.Wallbox.WallboxAttribute.AcPhaseLineId1.ToString();
            var acPhaseLineId2Str = netwb.Wallbox.WallboxAttribute.AcPhaseLineId2.ToString();
            var acPhaseLineId3Str = netwb.Wallbox.WallboxAttribute.AcPhaseLineId3.ToString();

            bool id1Tryparse = Enum.TryParse(acPhaseLineId1Str, out VelleVoEncoder.ACPhaseLineID acPhaseLineId1);
            bool id2Tryparse = Enum.TryParse(acPhaseLineId2Str, out VelleVoEncoder.ACPhaseLineID acPhaseLineId2);
            bool id3Tryparse = Enum.TryParse(acPhaseLineId3Str, out VelleVoEncoder.ACPhaseLineID acPhaseLineId3);

            // Dynamic load management is sent as on only when the wallbox supports this command
            // and the stored flag is set. Otherwise false is sent.
            var canExecute = await _wallboxCommandsCompatibilityService.CanExecuteBleCommand(Sockets.CCS1, netwb.Wallbox, DeviceCommand.SetISetModeConfigUrban, 0);

            // For example, canExecute false with the stored flag true gives false, while both true
            // gives true.
            var isDynamicLoadManagementOn = canExecute && netwb.Wallbox.WallboxAttribute.IsDynamicLoadManagementOn;

            // The grid total power and the external slave count come from the network attributes,
            // the per-line current limits come from the wallbox, and the imbalance is always sent
            // as 0.
            var requestParams = new MasterModeConfigResponse
            {
                SupplyGridPhaseConnectedToEVSEL1 = id1Tryparse ? acPhaseLineId1 : VelleVoEncoder.ACPhaseLineID.PhaseL1,
                SupplyGridPhaseConnectedToEVSEL2 = id2Tryparse ? acPhaseLineId2 : VelleVoEncoder.ACPhaseLineID.PhaseL2,
                SupplyGridPhaseConnectedToEVSEL3 = id3Tryparse ? acPhaseLineId3 : VelleVoEncoder.ACPhaseLineID.PhaseL3,
                GridTotalPower = netwb.Network.NetworkAttributeDto.ChargersMaxPower,
                ExternalSlavesNum = netwb.Network.NetworkAttributeDto.SlaveNumber,
                GridMaxCurrentL1 = netwb.Wallbox.WallboxAttribute.GridMaxCurrentL1,
                GridMaxCurrentL2 = netwb.Wallbox.WallboxAttribute.GridMaxCurrentL2,
                GridMaxCurrentL3 = netwb.Wallbox.WallboxAttribute.GridMaxCurrentL3,
                IsDynamicLoadManagementOn = isDynamicLoadManagementOn,
                ThreePhaseGridMaxImbalance = 0
            };

            // The V2 master request is written in one piece. The whole configuration is logged if
            // the write fails.
            var setMModeRequest = _encoder.SetMasterModeConfigV2Request(requestParams);
            if (!await action.WriteAsync(setMModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetMasterModeConfigV2Request), requestParams);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerSetMModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task InnerSetSCModeConfigAsync(NetworkWallboxDto networkWallbox)
    {
        // This constructor takes the main thread before the service and wallbox, an argument order
        // different from the other mode configuration actions.
        var action = new SetSCModeConfig(_connectedDevice!, _sender, _mainThread, this, networkWallbox, _loggerFactory.CreateLogger<SetSCModeConfig>());
        try
        {
            await action.InitAsync();
            await action.StartServiceAsync();

            // Both values come from the network attributes rather than the wallbox attributes.
            var requestParams = new SelfConsumptionModeConfigRequest
            {
                SupplyGrid3F = networkWallbox.Network.NetworkAttributeDto.GridIsThreePhase,
                PhotovoltaicPeakPower = networkWallbox.Network.NetworkAttributeDto.PhotovoltaicPeakPower
            };

            var setSCModeRequest = _encoder.SetSelfConsumptionModeConfigRequest(requestParams);
            if (!await action.WriteAsync(setSCModeRequest))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method} {@Config}", nameof(VelleVoEncoder.SetSelfConsumptionModeConfigRequest), requestParams);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerSetSCModeConfigAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteThreePhaseAutoSwitchOn(bool enable)
    {
        // Writes one Bool parameter that turns automatic three-phase switching on or off.
        var action = new WriteThreePhaseAutoSwitchOn(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteThreePhaseAutoSwitchOn>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Writing three phase auto switch: {@Value}", enable);

            // The flag is written as given. A request longer than 20 bytes goes out in more than
            // one write.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.ThreePhaseAutoSwitchOn, Type = VariantTypes.Bool, Data = enable },
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}, {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteThreePhaseAutoSwitchOn), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    public async Task WriteSupplyGridCurrentExtendedRangeSensorOn(bool enable)
    {
        // Writes one Bool parameter for the CT box extended-range sensor.
        var action = new WriteSupplyGridCurrentExtendedRangeSensorOn(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteSupplyGridCurrentExtendedRangeSensorOn>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Writing supply grid current extended range sensor: {@Value}", enable);

            // Same single-Bool pattern as the three-phase write, with a different parameter id.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.CtBoxExtendedRangeSensorOn, Type = VariantTypes.Bool, Data = enable },
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}, {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteSupplyGridCurrentExtendedRangeSensorOn), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }


    public async Task WriteDryContactMode(DryContactModes mode)
    {
        // Writes the dry contact mode as one U8 parameter.
        var action = new WriteDryContactMode(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<WriteDryContactMode>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("Writing dry contact mode: {@Value}", mode);

            // The enum is cast to a byte without a range check, so the same low-byte truncation as
            // in WriteExternallyManagedMode applies.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.DryContactMode, Type = VariantTypes.U8, Data = (byte)mode },
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}, {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteDryContactMode), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// When OCPP mode is off, the server and station id are sent as empty strings, which overwrites
    /// any values stored on the charger. A null server or id is also sent as empty.
    /// </summary>
    public async Task WriteOcppConfiguration(IWallboxDto wallbox)
    {
        // All three OCPP parameters are written together in one request.
        var action = new WriteOcppConfiguration(_connectedDevice!, _sender, _mainThread,_loggerFactory.CreateLogger<WriteOcppConfiguration>());

        try
        {
            await action.InitAsync();

            _logger.LogDebug("writing ocpp configurartion");

            // Only the mode flag decides whether the stored server and id are used.
            var ocppMode = wallbox.WallboxAttribute.IsOcppMode;
            var ocppServer = string.Empty;
            var ocppId = string.Empty;

            if (ocppMode)
            {
                ocppServer = wallbox.WallboxAttribute.OcppServer ?? string.Empty;
                ocppId = wallbox.WallboxAttribute.OcppId ?? string.Empty;
            }

            // The order in the request is server link, station id, then mode. Long server links
            // make the request span several 20-byte writes.
            var parameters = new List<GetParametersResponse.ParameterItem>()
                             {
                                 new() { Parameter = ParameterName.OcppServerConnectionLink, Type = VariantTypes.String, Data = ocppServer },
                                 new() { Parameter = ParameterName.OcppStationId, Type = VariantTypes.String, Data = ocppId },
                                 new() { Parameter = ParameterName.OcppMode, Type = VariantTypes.Bool, Data = ocppMode }
                             }.ToArray();

            await action.StartServiceAsync();

            var chunks = _encoder.SetParametersRequest(parameters).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}, {@Parameter}", nameof(VelleVoEncoder.SetParametersRequest), parameters);
                }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(WriteOcppConfiguration), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Sends both board tokens in one request. The first failed chunk stops the loop.
    /// </summary>
    public async Task SetDoubleThingsboardToken(string primaryToken, string secondaryToken)
    {
        // Both tokens go into one request, built before the action is initialised.
        var action = new SetDoubleThingsboardToken(_connectedDevice!, _sender, _mainThread, _loggerFactory.CreateLogger<SetDoubleThingsboardToken>());

        try
        {
            _logger.LogDebug("writing double thingsboard token request");

            // The request is built before InitAsync, so building it cannot fail after the action
            // has started listening.
            var request = new SetDoubleThingsboardTokenRequest
            {
                ThingsboardTokenPrimaryBoard = primaryToken,
                ThingsboardTokenSecondaryBoard = secondaryToken
            };
            await action.InitAsync();

            await action.StartServiceAsync();

            var chunks = _encoder.SetDoubleThingsboardTokenRequest(request).ToChunk(NewProtocolSendMtu);
            foreach (var chunk in chunks)
            {
                if (!await action.WriteAsync(chunk))
                {
                    await action.StopServiceAsync();

                    SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                    _logger.LogError("{@Method}", nameof(VelleVoEncoder.SetDoubleThingsboardTokenRequest));
                    // Stops sending the remaining token pieces once a write fails.
                    break;
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(SetDoubleThingsboardToken), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Starts the firmware update by asking the charger to enter OTA mode. This method also runs
    /// whenever a DeviceOta message arrives on the bus.
    /// </summary>
    public async Task OtaFlashAsync(UpdateOtaDto dto)
    {
        // Because DeviceOta messages also call this, one can arrive while another request is
        // running. Nothing here waits for that request to finish.
        var action = new OtaFlash(_connectedDevice!, _sender, this, dto, _mainThread, _loggerFactory.CreateLogger<OtaFlash>());
        try
        {
            await action.InitAsync();

            await action.StartServiceAsync();

            // The OTA entry request takes no arguments and is written in one piece.
            var ota = _encoder.EnterOTARequest();

            _logger.LogDebug("Writing EnterOTARequest");
            if (!await action.WriteAsync(ota))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.EnterOTARequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(OtaFlashAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Asks the link for a 512-byte MTU before requesting the charger's maximum PDU length. The
    /// OtaYModem action later relies on the reply to size its packets.
    /// </summary>
    public async Task OtaRetrieveMtuAsync(UpdateOtaDto wbDto)
    {
        var action = new OtaRetrieveMtu(_connectedDevice!, _sender, this, wbDto, _mainThread, _loggerFactory.CreateLogger<OtaRetrieveMtu>());
        try
        {
            // The value returned by the MTU request is not kept, so only the charger's PDU reply
            // sizes the later packets.
            await action.InitAsync();
            // The MTU request must complete before the PDU request is written, so the charger sees
            // the larger link size when it answers.
            await _connectedDevice!.RequestMtuAsync(512);

            _logger.LogDebug("Writing OTAPDURequest");
            await action.StartServiceAsync();

            // The PDU length request is written once the larger MTU has been requested.
            var req = _encoder.OTAPDURequest();
            if (!await action.WriteAsync(req))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(VelleVoEncoder.OTAPDURequest));
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(OtaRetrieveMtuAsync), e);
            action.StopEvents();
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Sends both firmware images to the charger in one packet stream sized by the PDU length the
    /// charger reported. The STM file goes first and the ESP file second in the encoder call, so
    /// swapping them changes the packet order. Both files are loaded whole into memory before any
    /// byte is written.
    /// </summary>
    public async Task OtaYModemAsync(UpdateOtaDto dto, OTAPDUResponse maxMtu)
    {
        OtaYModem? action = null;
        try
        {
            // The ESP image comes from GetSoftwareAsync and the STM image from GetFirmwareAsync,
            // both chosen by the same profile name and id.
            var espFile = await _firmwareRepository.GetSoftwareAsync(dto.DeviceProfile.Name, dto.DeviceProfile.Id, dto.EspVersion);
            var stmFile = await _firmwareRepository.GetFirmwareAsync(dto.DeviceProfile.Name, dto.DeviceProfile.Id, dto.StmVersion);

            // The whole file contents are read as byte arrays and wrapped in streams for the
            // encoder.
            var esp32FileByte = espFile.Bytes;
            var stm32FileByte = stmFile.Bytes;

            using var esp32FileStream = new MemoryStream(esp32FileByte);
            using var stm32FileStream = new MemoryStream(stm32FileByte);

            // Packets are built from the negotiated MaxPDULength, not from NewProtocolSendMtu. Run
            // OtaRetrieveMtuAsync first so that this length is known.
            var chunks = _encoder.YModemPacket(stm32FileStream, esp32FileStream, maxMtu.MaxPDULength);
            // The action is created only after both files load. If a file fails to load, the
            // action is still null, which is why the catch uses a null-conditional StopEvents.
            action = new OtaYModem(_connectedDevice!, _sender, this, chunks, _mainThread, _loggerFactory.CreateLogger<OtaYModem>());

            // The action receives the prepared packet sequence together with the service itself.
            await action.InitAsync();
            await action.StartServiceAsync();

            _logger.LogDebug("Writing YModem");
            // Only this fixed opening sequence is written here. The prepared packets are handed to
            // the OtaYModem action and sent from there.
            if (!await action.WriteAsync([0x72, 0x62, 0x0D]))
            {
                await action.StopServiceAsync();

                SendErrorMessage(BleDescriptions.BleErrorWriteCharacteristic.ToString());

                _logger.LogError("{@Method}", nameof(OtaYModemAsync));
            }
        }
        catch (Exception e)
        {
            action?.StopEvents();
            _logger.LogError("{@Method} {@Exception}", nameof(OtaYModemAsync), e);
            SendErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// If subscribing fails, an orchestrator error is sent rather than thrown, so construction
    /// still completes.
    /// </summary>
    private void SubscribeMessages()
    {
        try
        {
            // Handlers are registered with this instance as the subscriber key.
            _sender.Subscribe<BleMessage<UpdateOtaDto>>(this, async m =>
                                                              {
                                                                  // Other message values on this channel are ignored.
                                                                  // The payload is passed to OtaFlashAsync as
                                                                  // received.
                                                                  if (m.Message == BleMessages.DeviceOta)
                                                                  {
                                                                      await OtaFlashAsync(m.Payload);
                                                                  }
                                                              });
            
            // A DeviceDisconnect command is answered through DisconnectAsync, which sends
            // DeviceDisconnected or Error.
            _sender.Subscribe<BleMessage>(this, async m =>
                                                {
                                                    if (m.Message == BleMessages.DeviceDisconnect)
                                                    {
                                                        await DisconnectAsync();
                                                    }
                                                });
        }
        catch (Exception e)
        {
            // Reported as an orchestrator error rather than a BLE error, with the exception text
            // as its description.
            _sender.SendMessage(this, OrchestratorMessage.Create(GetType(), OrchestratorMessages.Error, e.Message));
        }
    }

    /// <summary>
    /// Every outgoing message is tagged with this service's type as the sender.
    /// </summary>
    private void SendMessage<T>(BleMessages message, T payload, string? messageDescr = null) where T : class
    {
        // No call in this class passes messageDescr, so it is always left null here.
        _sender.SendMessage(this, BleMessage<T>.Create(GetType(), payload, message, messageDescr));
    }

    private void SendMessage(BleMessages message)
    {
        // Message without payload, used for disconnect and not-detected notices.
        _sender.SendMessage(this, BleMessage.Create(GetType(), message));
    }

    private void SendErrorMessage(string errorMessage)
    {
        // Every error in this class goes out as BleMessages.Error with the text as its
        // description, for example an exception message or the BleErrorWriteCharacteristic name.
        _sender.SendMessage(this, BleMessage.Create(GetType(), BleMessages.Error, errorMessage));
    }
}
