using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using ConnectivityChangedEventArgs = Microsoft.Maui.Networking.ConnectivityChangedEventArgs;

namespace prilalin.lorremex.Features.Wallbox.Details;

/// <summary>
/// The page of one wallbox: its name and network, the favourite star, the Bluetooth link with
/// its retry, and three tabs (dashboard, recharge sessions, configuration) whose view models this
/// one builds. Those view models take the current page's view model as theirs, so they are built
/// in OnNavigatedTo, once this page is shown, and this view model stays the page's binding
/// context.
/// </summary>
public partial class WallboxPageViewModel : BaseViewModel
{
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IBleService _bleService;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IWallboxService _wallboxService;
    private readonly IEvseService _evseService;
    private readonly INetworkService _networkService;
    private readonly ISocketService _socketService;
    private readonly IWallboxCommandsCompatibilityService _compatibilityService;
    private readonly IOTAService _otaService;
    private readonly IDeviceProfileService _deviceProfileService;
    private OtaConfigurationDto _otaConfiguration;
    private bool _isLeaving;

    /// <summary>
    /// Saving a change raises update events while the wallbox is still being read over Bluetooth;
    /// the reload they start waits for that read, as the wallbox answers one request at a time.
    /// </summary>
    private readonly SemaphoreSlim _wallboxAccess = new(1, 1);

    [ObservableProperty] private IWallboxDto _wallboxDto;
    [ObservableProperty] private NetworkDto _networkDto;
    [ObservableProperty] private UserDto _user;
    [ObservableProperty] private bool _isAdmin;
    [ObservableProperty] private bool _isFavorite;
    [ObservableProperty] private BleConnectionInfoDto _bleConnectionInfoDto = new();
    [ObservableProperty] private ObservableCollection<WallboxTabsDto> _tabs;
    [ObservableProperty] private WallboxTabsDto _selectedItemTab;
    [ObservableProperty] private int _selectedViewIndex;
    [ObservableProperty] private DashboardViewModel _dashboardVM;
    [ObservableProperty] private RechargesViewModel _rechargesVM;
    [ObservableProperty] private IConfigurationViewModel _configurationVM;

    public WallboxPageViewModel(ISendMessages sender, IConnectionService connectionService, ILogger<WallboxPageViewModel> logger,
        IBleServiceWrapper bleServiceWrapper, IBleService bleService, IWallboxRepository wallboxRepository,
        IWallboxService wallboxService, IEvseService evseService, INetworkService networkService, ISocketService socketService,
        IWallboxCommandsCompatibilityService compatibilityService, IOTAService otaService, IDeviceProfileService deviceProfileService)
        : base(sender, connectionService, logger)
    {
        _bleServiceWrapper = bleServiceWrapper;
        _bleService = bleService;
        _wallboxRepository = wallboxRepository;
        _wallboxService = wallboxService;
        _evseService = evseService;
        _networkService = networkService;
        _socketService = socketService;
        _compatibilityService = compatibilityService;
        _otaService = otaService;
        _deviceProfileService = deviceProfileService;

        // The tab view is bound before any data arrives, so the tabs exist from the start.
        Tabs = new ObservableCollection<WallboxTabsDto>
        {
            new(WallboxTabsDto.EnumWallboxTab.Dashboard, Localizator.Instance["Dashboard"], true),
            new(WallboxTabsDto.EnumWallboxTab.Telemetry, Localizator.Instance["Recharges"], false),
            new(WallboxTabsDto.EnumWallboxTab.Configuration, Localizator.Instance["Configuration"], false),
        };
        SelectedItemTab = Tabs[0];
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            SetBusy();
            var details = (WallboxDetailsDto)parameters;
            WallboxDto = details.Wallbox;
            NetworkDto = details.NetworkDto;
            User = details.UserDto;
            IsAdmin = details.CurrentUserIsAdmin;
            _otaConfiguration = details.OtaConfiguration;
            IsFavorite = await _wallboxService.IsFavoriteLocalWallboxAsync(WallboxDto.SerialNumber);
            var members = details.Members ?? await GetMembersAsync();

            DashboardVM = new DashboardViewModel(this, WallboxDto, NetworkDto, User, _otaConfiguration, IsAdmin, BleConnectionInfoDto,
                _bleServiceWrapper, _socketService, _compatibilityService, _otaService, _deviceProfileService, _logger);
            RechargesVM = new RechargesViewModel(WallboxDto, members, User, new ChargesTransactionFilters { Start = DateTime.Now, End = DateTime.Now }, IsAdmin);
            ConfigurationVM = ConfigurationViewModelFactory.Create(WallboxDto, NetworkDto, IsAdmin, User, BleConnectionInfoDto);

            _wallboxService.WallboxUpdated += WallboxUpdatedEventHandler;
            _evseService.EvseUpdated += WallboxUpdatedEventHandler;
            _networkService.OnNetworkUpdated += NetworkUpdatedEventHandler;
            _bleService.DeviceConnectionLost += DeviceConnectionLostEventHandler;

            await DashboardVM.RefreshAsync();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }

        // The page is usable with the backend's data while the wallbox is looked for.
        await ConnectBleAsync(false);
    }

    /// <summary>
    /// Back from a page opened from here (a configuration step, the session details, the firmware
    /// update): what it changed is read again, and a finished firmware update is saved.
    /// </summary>
    public override async Task OnNavigatedBack(object parameters)
    {
        try
        {
            if (parameters is UpdateOtaDto { IsSuccessfully: true } update)
            {
                WallboxDto.WallboxAttribute.ESP32 = update.EspVersion;
                WallboxDto.WallboxAttribute.StmVersion = update.StmVersion;
                await _evseService.UpdateEvseFirmwareVersionAsync(WallboxDto, update.StmVersion, update.EspVersion);
            }

            await ReloadAsync();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, false);
        }
    }

    public override async Task NavigateBack()
    {
        await LeaveAsync();
        await base.NavigateBack();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task TabViewSelectedIndexChanged(int selectedViewIndex)
    {
        SelectedViewIndex = selectedViewIndex;
        for (var i = 0; i < Tabs.Count; i++)
        {
            Tabs[i].IsSelected = i == selectedViewIndex;
        }

        SelectedItemTab = Tabs.ElementAtOrDefault(selectedViewIndex);

        try
        {
            // Each tab loads what it shows the first time it is opened.
            switch (SelectedItemTab?.Idx)
            {
                case WallboxTabsDto.EnumWallboxTab.Telemetry when RechargesVM is not null:
                    SetBusy();
                    await RechargesVM.LoadTransactionTab();
                    break;
                case WallboxTabsDto.EnumWallboxTab.Configuration when ConfigurationVM is not null:
                    await ConfigurationVM.LoadConfigurationAsync(DashboardVM?.ChargingButtonsViewModel?.EvseStateDto?.EvseState.IsCharging());
                    break;
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
        finally
        {
            SetNotBusy();
        }
    }

    /// <summary>
    /// The favourite list lives on the phone, so it works offline too.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Favorite()
    {
        try
        {
            await _wallboxService.SetLocalWallboxAsFavoriteAsync(WallboxDto.SerialNumber, !IsFavorite);
            IsFavorite = !IsFavorite;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    /// <summary>
    /// Retry of the Bluetooth link; showAlert tells the user why it failed.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BleConnection(bool showAlert)
    {
        await ConnectBleAsync(showAlert);
    }

    /// <summary>
    /// Export: the recharge list turns into a selection list.
    /// </summary>
    [RelayCommand]
    private void StartSelection()
    {
        if (RechargesVM is null)
        {
            return;
        }

        RechargesVM.IsSelectionMode = true;
        RechargesVM.AllSelected = false;
        RechargesVM.SelectDeselectAllText = Localizator.Instance["SelectAll"];
    }

    /// <summary>
    /// Download: the selected sessions go out as a CSV report.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ShareTransactions()
    {
        if (RechargesVM is null)
        {
            return;
        }

        await RechargesVM.ShareTransactionsAsync();
    }

    protected override async void OnConnectivityChange(ConnectivityChangedEventArgs e)
    {
        try
        {
            if (ConfigurationVM is not null)
            {
                await ConfigurationVM.OnConnectivityChangeAsync();
            }

            if (DashboardVM is not null)
            {
                await DashboardVM.RefreshAsync();
            }
        }
        catch (Exception exception)
        {
            _logger.LogError("{@Exception}", exception);
        }
    }

    /// <summary>
    /// Looks for the wallbox over Bluetooth. Once linked, the dashboard reads it and the
    /// configuration tab syncs its firmware versions and clock.
    /// </summary>
    private async Task ConnectBleAsync(bool showAlert)
    {
        if (WallboxDto is null || DashboardVM is null || BleConnectionInfoDto.IsConnecting)
        {
            return;
        }

        try
        {
            if (!_bleServiceWrapper.IsBluetoothStateOn())
            {
                BleConnectionInfoDto.SetNotConnected();
                if (showAlert)
                {
                    await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["BleMustBeActive"], Localizator.Instance["Ok"]);
                }

                return;
            }

            if (!_bleServiceWrapper.IsConnectedTo(WallboxDto.SerialNumber))
            {
                BleConnectionInfoDto.SetConnecting();
                var result = await ConnectToDevice(_bleServiceWrapper, await CreateConnectionRequest(_wallboxRepository, WallboxDto.SerialNumber));
                if (result.State != ChargerServiceState.Success)
                {
                    _logger.LogError("{@Method} {@State} {@Message}", nameof(ConnectToDevice), result.State, result.ErrorMessage);
                    BleConnectionInfoDto.SetNotConnected();
                    if (showAlert)
                    {
                        await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["ErrorCommunicationBluetooth"], Localizator.Instance["Ok"]);
                    }

                    return;
                }
            }

            BleConnectionInfoDto.SetConnected();
            await _wallboxService.LocalUpdateLastConnectedAsync(WallboxDto.SerialNumber);
            await _wallboxAccess.WaitAsync();
            try
            {
                await DashboardVM.RefreshAsync();
                await ConfigurationVM.LoadConfigurationAsync(DashboardVM.ChargingButtonsViewModel.EvseStateDto?.EvseState.IsCharging());
            }
            finally
            {
                _wallboxAccess.Release();
            }
        }
        catch (Exception e)
        {
            BleConnectionInfoDto.SetNotConnected();
            await ManageExceptionAsync(e, showAlert);
        }
    }

    /// <summary>
    /// Reads the wallbox and its network again and hands them to the tabs.
    /// </summary>
    private async Task ReloadAsync()
    {
        if (WallboxDto is null || _isLeaving)
        {
            return;
        }

        await _wallboxAccess.WaitAsync();
        try
        {
            await InnerReloadAsync();
        }
        finally
        {
            _wallboxAccess.Release();
        }
    }

    private async Task InnerReloadAsync()
    {
        var wallbox = await _evseService.GetEvseBySerialNumberAsync(WallboxDto.SerialNumber, true);
        if (wallbox is not null)
        {
            WallboxDto = wallbox;
        }

        var network = IsOffline ? null : await _networkService.GetNetworkByUid(NetworkDto.Uid);
        if (network is not null)
        {
            NetworkDto = network;
        }

        if (RechargesVM is not null)
        {
            RechargesVM.WallboxDto = WallboxDto;
        }

        if (ConfigurationVM is not null)
        {
            await ConfigurationVM.ReloadWallboxAsync(WallboxDto.SerialNumber);
            await ConfigurationVM.ReloadNetworkAsync(NetworkDto.Uid);
        }

        if (DashboardVM is not null)
        {
            await DashboardVM.ReloadAsync(WallboxDto, NetworkDto);
        }
    }

    /// <summary>
    /// The members feed the user filter of the recharge list; without them the list still works.
    /// </summary>
    private async Task<IList<MemberDto>> GetMembersAsync()
    {
        try
        {
            return await _networkService.GetAllMembersInNetworkAsync(NetworkDto, IsOffline);
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            return new List<MemberDto>();
        }
    }

    /// <summary>
    /// A change saved from another page is applied only while this page is on top: pages above it
    /// may be talking to the wallbox, and they come back through OnNavigatedBack, which reloads.
    /// </summary>
    private async void WallboxUpdatedEventHandler(object sender, StringEventArgs e)
    {
        if (WallboxDto is null || e?.Value != WallboxDto.SerialNumber || !IsCurrentPage())
        {
            return;
        }

        try
        {
            await ReloadAsync();
        }
        catch (Exception exception)
        {
            _logger.LogError("{@Exception}", exception);
        }
    }

    private async void NetworkUpdatedEventHandler(object sender, StringEventArgs e)
    {
        if (NetworkDto is null || WallboxDto is null || e?.Value != NetworkDto.Uid)
        {
            return;
        }

        try
        {
            // Removed from the network (configuration tab), the wallbox is gone from the phone too:
            // the app returns to its root, and this page lets the wallbox go.
            if (e is NetworkUpdatedEventArgs { Reason: NetworkUpdatedReason.EvseRemovedFromNetwork }
                && !await _wallboxService.CheckIfExistsInLocalAsync(WallboxDto.SerialNumber))
            {
                await LeaveAsync();
                return;
            }

            if (IsCurrentPage())
            {
                await ReloadAsync();
            }
        }
        catch (Exception exception)
        {
            _logger.LogError("{@Exception}", exception);
        }
    }

    private async void DeviceConnectionLostEventHandler(object sender, EventArgs e)
    {
        if (_isLeaving || !BleConnectionInfoDto.IsConnected)
        {
            return;
        }

        BleConnectionInfoDto.SetNotConnected();
        try
        {
            if (ConfigurationVM is not null)
            {
                await ConfigurationVM.OnDeviceConnectionLostAsync();
            }

            if (DashboardVM is not null && IsCurrentPage())
            {
                await DashboardVM.RefreshAsync();
            }
        }
        catch (Exception exception)
        {
            _logger.LogError("{@Exception}", exception);
        }
    }

    private bool IsCurrentPage() => Shell.Current?.CurrentPage?.BindingContext == this;

    /// <summary>
    /// Leaving the page ends its Bluetooth link and its subscriptions.
    /// </summary>
    private async Task LeaveAsync()
    {
        _isLeaving = true;
        _wallboxService.WallboxUpdated -= WallboxUpdatedEventHandler;
        _evseService.EvseUpdated -= WallboxUpdatedEventHandler;
        _networkService.OnNetworkUpdated -= NetworkUpdatedEventHandler;
        _bleService.DeviceConnectionLost -= DeviceConnectionLostEventHandler;
        AbortConnection();

        try
        {
            if (WallboxDto is not null && _bleServiceWrapper.IsConnectedTo(WallboxDto.SerialNumber))
            {
                using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
                await _bleServiceWrapper.DisconnectAsync(cts);
            }
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
        }

        BleConnectionInfoDto.SetNotConnected();
    }
}
