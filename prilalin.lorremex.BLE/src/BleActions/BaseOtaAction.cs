/*
 * Base classes for OTA actions on a second service of the device, set up like the configuration
 * actions: a write characteristic for commands and an indication characteristic whose updates go
 * to an abstract handler. Here InitAsync, StartServiceAsync, StopServiceAsync and WriteAsync do
 * not check for null, so InitAsync must find the service and characteristics before the others are
 * used. BaseTransferOtaAction adds two file transfer characteristics on the same service.
 * WriteTransferAsync sends data through the receive characteristic, and notifications from the
 * transmit characteristic go to a second abstract handler. Its InitAsync, StartServiceAsync and
 * StopServiceAsync hide the base versions and call them first, so they take effect only through a
 * BaseTransferOtaAction reference.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using System.Threading;
using vellevo;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

public abstract class BaseOtaAction
{
    /// <summary>
    /// Static, so one value is shared by every instance, and each constructor writes the same
    /// string to it.
    /// </summary>
    private  static string _configurationBleService;
    private readonly string _configurationCharWrite;
    private readonly string _configurationCharIndication;
    private readonly IDevice _device;
    protected ILogger _logger;

    private ICharacteristic _configurationIndicationChar;

    private ICharacteristic _configurationWriteChar;
    protected IService ConfigurationService;

    protected ICharacteristic FileTransferReceiveCharacteristic;
    protected ICharacteristic FileTransferTransmitCharacteristic;
    protected readonly string OtaCharFileTransferReceive;
    protected readonly string OtaCharFileTransferTransmit;
    protected readonly ISendMessages Sender;
    private readonly IMainThread _mainThread;
    /// <summary>
    /// Shared with subclasses and never replaced, so once StopServiceAsync cancels it, every later
    /// call on this instance gets a cancelled token.
    /// </summary>
    protected readonly CancellationTokenSource CancellationToken;
    protected readonly VelleVoDecoder Decoder;

    protected BaseOtaAction(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger)
    {
        _device = device;
        Sender = sender;
        _mainThread = mainThread;
        CancellationToken = new CancellationTokenSource();
        Decoder = VelleVoFactory.Decoder();
        _configurationBleService = "01000000-e814-4b55-bbca-2c58013d29f8";
        _configurationCharWrite = "01030000-e814-4b55-bbca-2c58013d29f8";
        _configurationCharIndication = "01040000-e814-4b55-bbca-2c58013d29f8";
        OtaCharFileTransferReceive = "01010000-e814-4b55-bbca-2c58013d29f8";
        OtaCharFileTransferTransmit = "01020000-e814-4b55-bbca-2c58013d29f8";
        _logger = logger;
    }

    public async Task InitAsync()
    {
        ConfigurationService = await _device.GetServiceAsync(Guid.Parse(_configurationBleService), 
            CancellationToken.Token);
        _configurationWriteChar =
            await ConfigurationService.GetCharacteristicAsync(Guid.Parse(_configurationCharWrite));
        _configurationIndicationChar =
            await ConfigurationService.GetCharacteristicAsync(Guid.Parse(_configurationCharIndication));
        // Lookup results are only logged here; a null result surfaces later, when
        // StartServiceAsync, StopServiceAsync or WriteAsync dereferences the field.
        _logger.LogDebug("{@Type}: is null {@Res}", "ConfigurationService", ConfigurationService == null);
        _logger.LogDebug("{@Type}: is null {@Res}", "_configurationWriteChar", _configurationWriteChar == null);
        _logger.LogDebug("{@Type}: is null {@Res}", "_configurationIndicationChar", 
            _configurationIndicationChar == null);
    }

    /// <summary>
    /// FileTransferReceiveCharacteristic is only set by BaseTransferOtaAction.InitAsync.
    /// </summary>
    public Task WriteTransferAsync(byte[] data)
    {
        // The main-thread task is returned directly, so the write's completion and any exception
        // reach the caller's await.
        return _mainThread.InvokeOnMainThreadAsync(
            () => FileTransferReceiveCharacteristic.WriteAsync(data, CancellationToken.Token));
    }

    public async Task StartServiceAsync()
    {
        _configurationIndicationChar.ValueUpdated += OnConfigurationIndicationCharOnValueUpdated;
        await _configurationIndicationChar.StartUpdatesAsync(CancellationToken.Token);
    }
    
    public async Task StopServiceAsync()
    {
        // Stopping, detaching and cancelling all run in one main-thread callback, with the cancel
        // last because StopUpdatesAsync uses the same token.
        await _mainThread.InvokeOnMainThreadAsync(async () =>
        {
            await _configurationIndicationChar.StopUpdatesAsync(CancellationToken.Token);
            _configurationIndicationChar.ValueUpdated -= OnConfigurationIndicationCharOnValueUpdated;
            CancellationToken.Cancel();
        });
    }

    public void StopEvents()
    {
        if (_configurationIndicationChar != null)
        {
            _configurationIndicationChar.ValueUpdated -= OnConfigurationIndicationCharOnValueUpdated;
        }
    }

    public async Task<bool> WriteAsync(byte[] data)
    {
        var wroteBytes = await _mainThread.InvokeOnMainThreadAsync(async () => await _configurationWriteChar.WriteAsync(data, CancellationToken.Token));
        // True only when the write result is zero; any other value gives false.
        return wroteBytes == 0;
    }

    protected abstract void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args);

    protected void SendMessage<T>(BleMessages message, T payload, string? messageDescr=null) where T : class
    {
        this.Sender.SendMessage(this, BleMessage<T>.Create(GetType(), payload, message, messageDescr));
    }
    
    protected void SendMessage(BleMessages message)
    {
        this.Sender.SendMessage(this, BleMessage.Create(GetType(), message));
    }
    
    protected void SendErrorMessage(string errorMessage)
    {
        this.Sender.SendMessage(this, BleMessage.Create(GetType(), BleMessages.ERROR, errorMessage));
    } 
}

/// <summary>
/// Its members use new rather than override, so through a BaseOtaAction-typed reference the base
/// versions run and the transfer characteristics are never set up or started.
/// </summary>
public abstract class BaseTransferOtaAction : BaseOtaAction
{
    protected BaseTransferOtaAction(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger) : base(device, sender, mainThread, logger)
    {
    }
    
    public new async Task InitAsync()
    {
        await base.InitAsync();
        // Looked up only after base.InitAsync has set ConfigurationService, and both come from
        // that same service.
        FileTransferReceiveCharacteristic =
            await ConfigurationService.GetCharacteristicAsync(Guid.Parse(OtaCharFileTransferReceive));
        FileTransferTransmitCharacteristic =
            await ConfigurationService.GetCharacteristicAsync(Guid.Parse(OtaCharFileTransferTransmit));
    }

    public async new Task StartServiceAsync()
    {
        await base.StartServiceAsync();
        // Notifications from the transmit characteristic are routed to
        // OnTransferReceiveCharacteristicOnValueUpdated, alongside the configuration handler
        // attached by the base call.
        FileTransferTransmitCharacteristic.ValueUpdated += OnTransferReceiveCharacteristicOnValueUpdated;
        await FileTransferTransmitCharacteristic.StartUpdatesAsync(CancellationToken.Token);
    }
    
    public new async Task StopServiceAsync()
    {
        // The base call cancels the shared token, so the transfer notifications are stopped first.
        FileTransferTransmitCharacteristic.ValueUpdated -= OnTransferReceiveCharacteristicOnValueUpdated;
        await FileTransferTransmitCharacteristic.StopUpdatesAsync(CancellationToken.Token);
        await base.StopServiceAsync();
    }
    
    /// <summary>
    /// Being protected, it is reached only from subclasses; outside callers resolve to the public
    /// base StopEvents, which detaches only the configuration handler.
    /// </summary>
    protected new void StopEvents()
    {
        base.StopEvents();
        // Unlike the base step there is no null check, so InitAsync must already have set the
        // transmit characteristic.
        FileTransferTransmitCharacteristic.ValueUpdated -= OnTransferReceiveCharacteristicOnValueUpdated;
    }

    /// <summary>
    /// Receives updates from FileTransferTransmitCharacteristic once StartServiceAsync has
    /// subscribed it, until StopServiceAsync or StopEvents detaches it.
    /// </summary>
    protected abstract void OnTransferReceiveCharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args);
}
