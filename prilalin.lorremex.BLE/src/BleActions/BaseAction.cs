/*
 * Base for BLE actions that talk to one device through a configuration service with a write
 * characteristic and an indication characteristic. InitAsync looks up the service and both
 * characteristics. StartServiceAsync sends indications to the subclass's abstract handler, and
 * WriteAsync sends command bytes on the main thread. The start, stop, event and write methods each
 * check their characteristic for null, so before InitAsync, or with no device, they do nothing or
 * return false. Helpers turn status responses into error text and publish messages through the
 * injected sender.
 */
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using vellevo;
using vellevo.Protocol;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace prilalin.lorremex.BLE.BleActions;

public abstract class BaseAction
{
    private const string ConfigurationBleService = "04000000-e814-4b55-bbca-2c58013d29f8";
    private const string ConfigurationCharWrite = "04010000-e814-4b55-bbca-2c58013d29f8";
    private const string ConfigurationCharIndication = "04020000-e814-4b55-bbca-2c58013d29f8";


    /// <summary>
    /// Created once in the constructor and never replaced, so after StopServiceAsync cancels it,
    /// every later call on this instance gets an already-cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _cancellationToken;
    private readonly IDevice _device;
    protected readonly ILogger _logger;
    private readonly IMainThread _mainThread;

    private ICharacteristic _configurationIndicationChar;

    private ICharacteristic _configurationWriteChar;
    protected IService ConfigurationService;

    protected readonly ISendMessages Sender;
    protected readonly VelleVoDecoder Decoder;

    protected BaseAction(IDevice device, ISendMessages sender, IMainThread mainThread, ILogger logger)
    {
        _device = device;
        Sender = sender;
        _cancellationToken = new CancellationTokenSource();
        Decoder = VelleVoFactory.Decoder();
        _mainThread = mainThread;
        _logger = logger;
    }

    public async Task InitAsync()
    {
        // With no device all three fields stay null, so StartServiceAsync, StopServiceAsync and
        // StopEvents do nothing and WriteAsync returns false.
        if (_device != null)
        {
            ConfigurationService = await _device.GetServiceAsync(Guid.Parse(ConfigurationBleService), _cancellationToken.Token);
            _configurationWriteChar = await ConfigurationService.GetCharacteristicAsync(Guid.Parse(ConfigurationCharWrite));
            _configurationIndicationChar = await ConfigurationService.GetCharacteristicAsync(Guid.Parse(ConfigurationCharIndication));
        }
    }

    public async Task StartServiceAsync()
    {
        if (_configurationIndicationChar != null)
        {
            // The handler is attached before updates start, so an indication that arrives as soon
            // as updates begin still has a receiver.
            _configurationIndicationChar.ValueUpdated += OnConfigurationIndicationCharOnValueUpdated;
            await _configurationIndicationChar.StartUpdatesAsync(_cancellationToken.Token);
        }
    }

    public async Task StopServiceAsync()
    {
        if (_configurationIndicationChar != null)
        {
            // Cancellation comes last because StopUpdatesAsync is given the same token and would
            // otherwise receive one that is already cancelled.
            await _configurationIndicationChar.StopUpdatesAsync(_cancellationToken.Token);
            _configurationIndicationChar.ValueUpdated -= OnConfigurationIndicationCharOnValueUpdated;
            _cancellationToken.Cancel();
        }
    }

    /// <summary>
    /// Only detaches the handler: updates on the device stay enabled and the token is not
    /// cancelled.
    /// </summary>
    public void StopEvents()
    {
        if (_configurationIndicationChar != null)
        {
            _configurationIndicationChar.ValueUpdated -= OnConfigurationIndicationCharOnValueUpdated;
        }
    }

    public async Task<bool> WriteAsync(byte[] data)
    {
        if (_configurationWriteChar != null)
        {
            // The write runs through IMainThread on the main thread, and its integer result is
            // awaited and passed back out.
            var wroteBytes = await _mainThread.InvokeOnMainThreadAsync(async () => await _configurationWriteChar.WriteAsync(data, _cancellationToken.Token));
            // True only when the write result is zero; any other value gives false.
            return wroteBytes == 0;
        }

        return false;
    }

    public static Guid GetConfigurationBleServiceId()
    {
        return Guid.Parse(ConfigurationBleService);
    }

    protected abstract void OnConfigurationIndicationCharOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args);

    /// <summary>
    /// The four listed status codes are returned by name. InvalidParameter becomes SUPPLY_HIGH only
    /// when a wallbox is given and its supply limit is over the threshold for its phase type. Every
    /// other case returns NONE as text.
    /// </summary>
    protected string GetError(StatusReponse statusResponse, NetworkWallboxDto netWb = null)
    {
        var errorDescription = BleDescriptions.NONE.ToString();

        if (statusResponse.Status is StatusCode.ProtocolVersionMismatch or StatusCode.CommandFailed
            or StatusCode.CommandTimeout or StatusCode.NotSupported)
        {
            errorDescription = statusResponse.Status.ToString();
        }
        else if (statusResponse.Status == StatusCode.InvalidParameter && netWb != null)
        {
            // supply high correction
            if (netWb.Network.NetworkAttributeDto.GridIsThreePhase && netWb.Network.NetworkAttributeDto.SupplyMaxPower > 100 ||
                !netWb.Network.NetworkAttributeDto.GridIsThreePhase && netWb.Network.NetworkAttributeDto.SupplyMaxPower > 10)
            {
                // Example: a three-phase grid with SupplyMaxPower 120 is over 100 and lands here.
                // A single-phase grid with 12 is over 10 and also lands here, while a single-phase
                // grid with 8 stays at NONE.
                errorDescription = BleDescriptions.SUPPLY_HIGH.ToString();
            }
        }

        // The device's own error message is only logged, never returned.
        _logger.LogDebug("{@ErrorDescription} {@Message}", errorDescription, statusResponse.ErrorMessage);
        return errorDescription;
    }

    protected void SendMessage<T>(BleMessages message, T payload, string messageDescr = null) where T : class
    {
        // GetType() gives the concrete subclass, so receivers can tell which action sent the
        // message.
        Sender.SendMessage(this, BleMessage<T>.Create(GetType(), payload, message, messageDescr));
    }

    protected void SendMessage(BleMessages message)
    {
        Sender.SendMessage(this, BleMessage.Create(GetType(), message));
    }

    protected void SendErrorMessage(string errorMessage)
    {
        // Always tagged as BleMessages.ERROR, while the overload below lets the caller pick the
        // message kind.
        Sender.SendMessage(this, BleMessage.Create(GetType(), BleMessages.ERROR, errorMessage));
    }    
    
    protected void SendErrorMessage(BleMessages message, string errorMessage)
    {
        Sender.SendMessage(this, BleMessage.Create(GetType(), message, errorMessage));
    }
}
