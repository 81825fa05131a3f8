/*
 * Runs the Wi-Fi step of wallbox setup. OnNavigatedTo takes the wallbox and a pairing flag from a
 * WifiPageDto, and must run before anything else, because every other member reads NetworkWallbox.
 * The scan command connects over BLE and replaces the result list. The next command checks the
 * switch and the chosen network, then pushes the following page. The switch and selection handlers
 * write straight into the wallbox's attributes, and InnerNext later reads those same attributes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Extensions;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox;

public partial class WiFiViewModel : BaseViewModel
{

    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IEvseService _evseService;

    /// <summary>
    /// Stays null until OnNavigatedTo assigns it. Its Wallbox is the shared object that the switch,
    /// the selection and the next step all change.
    /// </summary>
    [ObservableProperty]
    private NetworkWallboxDto _networkWallbox;

    /// <summary>
    /// Decides whether stored Wi-Fi is erased on arrival and which page follows when Wi-Fi is
    /// switched off.
    /// </summary>
    [ObservableProperty]
    private bool _isPairing;

    [ObservableProperty]
    private WifiResultDto _selectedWifiResult;

    /// <summary>
    /// The page's switch. The wallbox attributes raise no change notifications, so the switch is
    /// bound here and the list under it follows this property.
    /// </summary>
    [ObservableProperty]
    private bool _wifiEnabled;


    [ObservableProperty]
    private ObservableCollection<WifiResultDto> _wifiResults;

    public WiFiViewModel(IBleServiceWrapper bleServiceWrapper,
        ISendMessages sender,
        IConnectionService connectionService,
        IWallboxRepository wallboxRepository,
        IEvseService evseService)
        : base(sender, connectionService)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxRepository = wallboxRepository;
        _evseService = evseService;
        // Starts as an empty collection, so the list binding and the selection handler never see
        // null before the first scan.
        WifiResults = [];
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync()
    {
        await NavigateBack();
    }

    public override async Task NavigateBack()
    {
        await Pop(NetworkWallbox.Wallbox.SerialNumber);
    }

    public override Task OnNavigatedTo(object? parameters)
    {
        // A parameter of any other type throws InvalidCastException. A null parameter throws on
        // the next line.
        var pairingDto = ((WifiPageDto)parameters);
        var networkWallboxDto = pairingDto.NetworkWallbox;
        bool isPairing = pairingDto.IsPairing;
        NetworkWallbox = networkWallboxDto;
        if (isPairing)
        {
            // Runs before the switch is read below, so the switch starts from the attribute as it
            // stands after erasing.
            NetworkWallbox.Wallbox.EraseWifi();
        }
        IsPairing = isPairing;
        // The generated setter only calls OnWifiEnabledChanged when the value differs, and that
        // handler writes the same value back to the attribute.
        WifiEnabled = NetworkWallbox.Wallbox.WallboxAttribute.WifiEnabled;
        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ScanWifi()
    {
        await InnerScanWifi();
    }

    private async Task InnerScanWifi()
    {
        try
        {
            // The finally block resets this on every exit path, including the early returns below.
            IsBusy = true;
            IBleServiceWrapper bleServiceWrapper = _bleServiceWrapper;
            var connectBleRequest = await CreateConnectionRequest(_wallboxRepository, NetworkWallbox.Wallbox.SerialNumber);
            var result = await ConnectToDevice(bleServiceWrapper, connectBleRequest);
            // If the connection fails, the method returns and leaves the current list untouched.
            if (result.State != ChargerServiceState.Success)
            {
                return;
            }

            var response = await ScanWifiAsync();
            if (response.HasErrors)
            {
                await DisplayAlert(AppResources.Warning, AppResources.ScanWifiError, AppResources.Ok);
                return;
            }

            var results = response.Result;
            // An empty scan shows a warning and keeps the previous list.
            if (!results.SafeAny())
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WifiScanNoResults"], Localizator.Instance["Ok"]);
                return;
            }

            // The whole collection is replaced rather than cleared, so the property notification
            // rebinds the view. SelectedWifiResult may still point at an item from the old list.
            WifiResults = new ObservableCollection<WifiResultDto>(results);
        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync(string manualInsert)
    {
        // bool.Parse accepts only "true" or "false", in any case. Other text throws here, outside
        // the try block in InnerNext.
        await InnerNext(bool.Parse(manualInsert));
    }

    private async Task InnerNext(bool manualInsert)
    {
        try
        {
            // With Wi-Fi switched off, urban wallboxes are stopped here. Other wallboxes get their
            // SSID and password cleared and skip the credential page.
            if (!NetworkWallbox.Wallbox.WallboxAttribute.WifiEnabled)
            {
                if (NetworkWallbox.Wallbox.IsUrban())
                {
                    await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["ToContinueYouNeedToConfigureWiFi"], Localizator.Instance["Ok"]);
                    return;
                }
                NetworkWallbox.Wallbox.WallboxAttribute.WifiSSID = string.Empty;
                NetworkWallbox.Wallbox.WifiPassword = string.Empty;
                if (IsPairing)
                {
                    await PushHelper.PushBlockUnblockPairPage(this, BlockUnblockPairDto.Create(new NetworkWallboxDto(NetworkWallbox.Network,NetworkWallbox.Wallbox)));
                    return;
                }

                await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(NetworkWallbox.Wallbox, NetworkWallbox.Network));
                return;
            }

            // Wi-Fi is on at this point, so the check passes only for manual entry or for a
            // selected network with a non-empty SSID.
            if (!IsWifiFullyConfigured(manualInsert))
            {
                await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["WifiSsIdPassEmpty"], Localizator.Instance["Ok"]);
                return;
            }

            // Tokens are fetched only for a wallbox that already has an Id and only outside
            // pairing. A null or empty result stops the flow.
            if (NetworkWallbox.Wallbox.Id != null && !IsPairing)
            {
                var tokens = await _evseService.GetEvseTokens(NetworkWallbox.Wallbox.SerialNumber);
                NetworkWallbox.Wallbox.ThingsBoardTokens = tokens;
                if (NetworkWallbox.Wallbox.ThingsBoardTokens == null || !NetworkWallbox.Wallbox.ThingsBoardTokens.Any())
                {
                    await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["ConfigWifiNotTokenError"], Localizator.Instance["Ok"]);
                    return;
                }
            }

            // Stored on the wallbox so that the next page receives the choice inside the DTO.
            NetworkWallbox.Wallbox.ManualInsertWifiCredential = manualInsert;
            await PushHelper.PushWifiCredential(this, WifiCredentialDto.Create(NetworkWallbox, IsPairing));

        }
        catch (Exception ex)
        {
            await ManageExceptionAsync(ex);
        }
    }

    private bool IsWifiFullyConfigured(bool manualInsert)
    {
        return manualInsert || ((SelectedWifiResult != null && !string.IsNullOrEmpty(SelectedWifiResult.Ssid)) || !NetworkWallbox.Wallbox.WallboxAttribute.WifiEnabled);
    }

    partial void OnWifiEnabledChanged(bool value)
    {
        // Writes through to the attribute that InnerNext checks.
        NetworkWallbox.Wallbox.WallboxAttribute.WifiEnabled = value;
    }

    partial void OnSelectedWifiResultChanged(WifiResultDto value)
    {
        // Clears every flag before setting the new one, so at most one entry shows as selected.
        // For example, picking B after A leaves A false and B true, and WifiSSID becomes B's SSID.
        // A null value throws on the next line.
        WifiResults.ToList().ForEach(f => f.IsSelected = false);
        SelectedWifiResult.IsSelected = true;
        NetworkWallbox.Wallbox.WallboxAttribute.WifiSSID = SelectedWifiResult.Ssid;
    }

    private async Task<BleServiceResult<List<WifiResultDto>>> ScanWifiAsync()
    {
        // The token source cancels the scan once the long timeout has passed. It is disposed when
        // the method returns, after the awaited scan finishes.
        using var scanCancellationTokenSource = new CancellationTokenSource(BleServiceWrapperConsts.VeryLongCancellationTokenTimeout);
        return await _bleServiceWrapper.ScanWifiAsync(scanCancellationTokenSource);
    }
}
