/*
 * View model for the wallbox wizard step where the user picks Ethernet, 4G or Wi-Fi. OnNavigatedTo
 * unpacks the page DTO into Network, Wallbox and IsPairing and preselects a connection, so it must
 * run before either command reads those properties. NextAsync first fetches two tokens by serial
 * number and writes them to the charger over BLE. It then stores the chosen connectivity on the
 * wallbox and pushes either the connectivity-check page or the Wi-Fi page, in create mode when
 * pairing and edit mode otherwise.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class ChooseInternetConnectionViewModel : BaseViewModel
{
    /// <summary>
    /// The three flags are not kept mutually exclusive here; each command resolves them in its own
    /// order, and when none is set both fall back to Wi-Fi.
    /// </summary>
    [ObservableProperty] private bool _isEthernetConnection;
    [ObservableProperty] private bool _is4GConnection;
    [ObservableProperty] private bool _isWiFiConnection;
    [ObservableProperty] private NetworkDto _network;
    [ObservableProperty] private IWallboxDto _wallbox;
    [ObservableProperty] private bool _isPairing;
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IEvseService _evseService;

    public ChooseInternetConnectionViewModel(IBleServiceWrapper bleServiceWrapper, IEvseService evseService,
        ILogger<ChooseInternetConnectionViewModel> logger, ISendMessages sender, IConnectionService connectionService)
        : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _evseService = evseService;
    }

    /// <summary>
    /// With concurrent executions disallowed, the generated command cannot execute while a previous
    /// run is still pending, so a double tap pushes only one page.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenDiagnosticsAsync()
    {
        try
        {
            var connectivity = ConnectivityTypeForScenario.Wifi;
            // 4G is checked before Ethernet, so if both are set, Cellular is chosen.
            if (Is4GConnection)
                connectivity = ConnectivityTypeForScenario.Cellular;
            else if (IsEthernetConnection)
                connectivity = ConnectivityTypeForScenario.Ethernet;
            else
                connectivity = ConnectivityTypeForScenario.Wifi;
            await PushHelper.PushUrbanDiagnosticPage(this,
                UrbanDiagnosticsPageDto.Create(Wallbox, connectivity));
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync()
    {
        try
        {
            SetBusy();
            var writeResult = await WriteDoubleThingsboardTokens(Wallbox.SerialNumber);
            // A false write result becomes an exception so that it takes the same catch path as
            // other failures, and no page is pushed.
            if (!writeResult) throw new Exception();

            // Ethernet wins the ternary below, which is the opposite order from
            // OpenDiagnosticsAsync when both flags are set.
            if (IsEthernetConnection || Is4GConnection)
            {
                Wallbox.WallboxAttribute.ConnectivityTypeForScenario =
                    IsEthernetConnection ? ConnectivityTypeForScenario.Ethernet : ConnectivityTypeForScenario.Cellular;
                if (IsPairing)
                    await PushHelper.PushCheckConnectivityPage(this,
                        CheckConnectivityDto.Create(new NetworkWallboxDto(Network, Wallbox)));
                else
                    await PushHelper.PushCheckConnectivityPage(this,
                        CheckConnectivityDto.Edit(new NetworkWallboxDto(Network, Wallbox)));
            }
            else
            {
                Wallbox.WallboxAttribute.ConnectivityTypeForScenario = ConnectivityTypeForScenario.Wifi;
                if (IsPairing)
                {
                    // The copies are taken after the connectivity type is set to Wifi above.
                    await PushHelper.PushWifiPage(this,
                        WifiPageDto.Create(new NetworkWallboxDto(Network.CreateDeepCopy(),
                            Wallbox.CreateDeepCopy())));
                }
                else
                {
                    await PushHelper.PushWifiPage(this,
                        WifiPageDto.Edit(new NetworkWallboxDto(Network.CreateDeepCopy(),
                            Wallbox.CreateDeepCopy())));
                }
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
        finally
        {
            // Runs after both success and failure, so the busy state set at the start is always
            // cleared.
            SetNotBusy();
        }
    }

    public override Task OnNavigatedTo(object? parameters)
    {
        // A non-null parameter of another type throws InvalidCastException; a null one fails on
        // the next line.
        var dto = (ChooseInternetConnectionPageDto)parameters;
        Network = dto.NetworkWallbox.Network;
        Wallbox = dto.NetworkWallbox.Wallbox;
        IsPairing = dto.IsPairing;
        // A new pairing always starts on Ethernet, while an edit restores the stored type; an
        // unmatched value leaves the flags unchanged.
        if (IsPairing)
        {
            IsEthernetConnection = true;
        }
        else
        {
            switch (dto.NetworkWallbox.Wallbox.WallboxAttribute.ConnectivityTypeForScenario)
            {
                case ConnectivityTypeForScenario.Wifi:
                    IsWiFiConnection = true;
                    break;
                case ConnectivityTypeForScenario.Ethernet:
                    IsEthernetConnection = true;
                    break;
                case ConnectivityTypeForScenario.Cellular:
                    Is4GConnection = true;
                    break;
            }
        }

        return base.OnNavigatedTo(parameters);
    }

    private async Task<bool> WriteDoubleThingsboardTokens(string serialNumber)
    {
        // At least two token entries are needed; with fewer, ElementAt(1) throws and NextAsync
        // handles it.
        var socketTokenDtos = await _evseService.GetEvseTokens(serialNumber);
        string token1 = socketTokenDtos.ElementAt(0).Token;
        string token2 = socketTokenDtos.ElementAt(1).Token;

        // The source cancels itself after the default timeout, bounding how long the BLE write can
        // wait.
        var cancelationToken = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        var response = await _bleServiceWrapper.WriteDoubleThingsboardTokens(token1, token2, cancelationToken);
        // Success is decided only by HasErrors on the BLE response.
        return !response.HasErrors;
    }
}
