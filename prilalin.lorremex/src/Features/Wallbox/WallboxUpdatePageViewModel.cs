using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox;

/// <summary>
/// Sends a downloaded firmware to the wallbox over Bluetooth and shows how far the transfer got.
/// The Bluetooth layer runs the steps itself (enter update mode, packet size, YModem transfer)
/// once it gets the DeviceOta message, and reports progress, success and errors on the message
/// bus. The page can only be left once the transfer ended; it hands the UpdateOtaDto back with
/// IsSuccessfully set.
/// </summary>
public partial class WallboxUpdatePageViewModel : BaseViewModel
{
    /// <summary>
    /// The wallbox acknowledges each packet within seconds; this long without any message means
    /// the transfer stopped.
    /// </summary>
    private static readonly TimeSpan TransferSilenceLimit = TimeSpan.FromSeconds(90);

    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private UpdateOtaDto _updateOtaDto;
    private DateTime _lastTransferMessage;

    [ObservableProperty] private string _description;
    [ObservableProperty] private string _versionsDescription;
    [ObservableProperty] private bool _isTransferring;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(TransferPercentageDisplay))] private double _transferPercentage;
    [ObservableProperty] private bool _isCompleted;
    [ObservableProperty] private bool _isSuccessfully;
    [ObservableProperty] private bool _errorsOccurred;

    public string TransferPercentageDisplay => FormatPercentage(TransferPercentage);

    public WallboxUpdatePageViewModel(ILogger<WallboxUpdatePageViewModel> logger, ISendMessages sender, IConnectionService connectionService,
        IBleServiceWrapper bleServiceWrapper, IWallboxRepository wallboxRepository)
        : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        _updateOtaDto = (UpdateOtaDto)parameters;
        HasBackButton = false;
        VersionsDescription = $"ESP32 {_updateOtaDto.EspVersion} - STM32 {_updateOtaDto.StmVersion}";

        await StartUpdateAsync();
    }

    /// <summary>
    /// Hands the result to the page below, which saves the new versions when the update worked.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task GoBack()
    {
        await Pop(_updateOtaDto);
    }

    /// <summary>
    /// "0 %" to "100 %" of the packets the wallbox acknowledged, rounded half up: 0.125 gives
    /// "13 %".
    /// </summary>
    public static string FormatPercentage(double transferred) =>
        $"{Math.Round(Math.Clamp(transferred, 0, 1) * 100, MidpointRounding.AwayFromZero):0} %";

    private async Task StartUpdateAsync()
    {
        ErrorsOccurred = false;
        IsCompleted = false;
        IsSuccessfully = false;
        TransferPercentage = 0;
        _updateOtaDto.IsSuccessfully = false;
        Description = Localizator.Instance["FwUpdateInProgress"];

        try
        {
            if (!_bleServiceWrapper.IsBluetoothStateOn())
            {
                Complete(false, Localizator.Instance["BleMustBeActive"]);
                return;
            }

            if (!_bleServiceWrapper.IsConnectedTo(_updateOtaDto.SerialNumber))
            {
                var connection = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, _updateOtaDto.SerialNumber));
                if (connection.State != ChargerServiceState.Success)
                {
                    _logger.LogError("{@Method} {@State} {@Message}", nameof(ConnectToDevice), connection.State, connection.ErrorMessage);
                    Complete(false, Localizator.Instance["ErrorCommunicationBluetooth"]);
                    return;
                }
            }

            _sender.Subscribe<BleMessage<OtaProgressionDto>>(this, OnOtaProgression);
            _sender.Subscribe<BleMessage>(this, OnBleMessage);
            _lastTransferMessage = DateTime.UtcNow;
            IsTransferring = true;
            _sender.SendMessage(this, BleMessage<UpdateOtaDto>.Create(GetType(), _updateOtaDto, BleMessages.DeviceOta));

            // Not awaited: the page that pushed this one goes on while the transfer runs.
            _ = WatchTransferAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            Complete(false, Localizator.Instance["FwUpdateFailed"]);
        }
    }

    /// <summary>
    /// Ends the transfer when the wallbox has gone silent.
    /// </summary>
    private async Task WatchTransferAsync()
    {
        while (IsTransferring)
        {
            await Task.Delay(TimeSpan.FromSeconds(5));
            if (IsTransferring && DateTime.UtcNow - _lastTransferMessage > TransferSilenceLimit)
            {
                _logger.LogError("{@Method} no answer from {@SerialNumber}", nameof(WatchTransferAsync), _updateOtaDto.SerialNumber);
                MainThread.BeginInvokeOnMainThread(() => Complete(false, Localizator.Instance["WallboxNotReachable"]));
                return;
            }
        }
    }

    private void OnOtaProgression(BleMessage<OtaProgressionDto> message)
    {
        if (message.Message != BleMessages.OTAPending || message.Payload is null)
        {
            return;
        }

        _lastTransferMessage = DateTime.UtcNow;
        MainThread.BeginInvokeOnMainThread(() => TransferPercentage = (double)message.Payload.Progression);
    }

    /// <summary>
    /// While the transfer runs, the Bluetooth layer talks only about it: an error or a lost link
    /// ends it.
    /// </summary>
    private void OnBleMessage(BleMessage message)
    {
        switch (message.Message)
        {
            case BleMessages.OTASuccessful:
                MainThread.BeginInvokeOnMainThread(() => Complete(true, Localizator.Instance["FwUpdateCompleted"]));
                break;
            case BleMessages.OTAAlreadyInProgress:
                MainThread.BeginInvokeOnMainThread(() => Complete(false, Localizator.Instance["FwUpdateAlreadyInProgress"]));
                break;
            case BleMessages.Error:
                _logger.LogError("{@Method} {@Message}", nameof(OnBleMessage), message.ErrorMessageDescription);
                MainThread.BeginInvokeOnMainThread(() => Complete(false, Localizator.Instance["FwUpdateFailed"]));
                break;
            case BleMessages.Disconnected:
                MainThread.BeginInvokeOnMainThread(() => Complete(false, Localizator.Instance["FwUpdateFailed"]));
                break;
        }
    }

    private void Complete(bool isSuccessfully, string description)
    {
        // A late message after the end (the wallbox restarts once updated) changes nothing.
        if (IsCompleted)
        {
            return;
        }

        _sender.Unsubscribe<BleMessage<OtaProgressionDto>>(this);
        _sender.Unsubscribe<BleMessage>(this);
        IsTransferring = false;
        IsCompleted = true;
        IsSuccessfully = isSuccessfully;
        ErrorsOccurred = !isSuccessfully;
        if (isSuccessfully)
        {
            TransferPercentage = 1;
        }

        Description = description;
        _updateOtaDto.IsSuccessfully = isSuccessfully;
    }
}
