/*
 * Shows the home screen: the user's networks, each marked if it has pending maintenance, plus
 * whether firmware updates are available for devices. The constructor subscribes to network,
 * download, wallbox and OTA service events and starts the first load. Commands, page appearance
 * and those events all lead into two refresh paths. The network path rebuilds MyNetworks and then
 * flags pending maintenance. The update path reloads DevicesUpdatesList and HasFwUpdatesAvailable.
 * Event handlers and commands catch their own errors and hand them to ManageExceptionAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Home;

public partial class HomeViewModel : BaseViewModel
{
    private readonly IBleService _bleService;
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IDownloadService _downloadService;
    private readonly IOTAService _otaService;
    private readonly IWallboxService _wallboxService;

    [ObservableProperty] private List<DevicesUpdatesDto> _devicesUpdatesList;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private bool _hasFwUpdatesAvailable;
    [ObservableProperty] private ObservableCollection<NetworkWithManagementDto> _myNetworks;

    public HomeViewModel(IBleService bleService, IBleServiceWrapper bleServiceWrapper, ISendMessages sender, IConnectionService connectionService, INetworkService networkService, IMaintenanceService maintenanceService, IDownloadService downloadService, IOTAService otaService, IWallboxService wallboxService) : base(sender, connectionService, null)
    {
        HasBackButton = false;
        _bleService = bleService;
        _bleServiceWrapper = bleServiceWrapper;
        _networkService = networkService;
        _maintenanceService = maintenanceService;
        _downloadService = downloadService;
        _otaService = otaService;
        _wallboxService = wallboxService;
        // All four network change events share one handler, so any insert, update, delete or
        // membership change reloads the whole list and the update info.
        _networkService.OnNetworkUpdated += OnNetworkUpdated;
        _networkService.OnNetworkDeleted += OnNetworkUpdated;
        _networkService.OnNetworkInserted += OnNetworkUpdated;
        _networkService.OnNetworkMembersUpdated += OnNetworkUpdated;
        _downloadService.DownloadCompleted += OnDownloadCompleted;
        _wallboxService.WallboxUpdated += CheckForWallboxesUpdates;
        _otaService.OnOtaAssigned += OtaAssignedEventHandler;
        // InitPage is started without being awaited, so the constructor returns while the first
        // load is still running. InitPage catches and reports its own exceptions.
        InitPage();
    }

    /// <summary>
    /// With AllowConcurrentExecutions false, the command cannot start again until its task has
    /// finished. A second tap therefore cannot push the page twice.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenCreateNewNetworkPage(NetworkWithManagementDto item)
    {
        await InnerOpenCreateNewNetwork();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private static async Task InfoAlert(NetworkWithManagementDto item)
    {
        await DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["NetworkInfoAlert"], Localizator.Instance["Ok"]);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenDevicesUpdatesDetails()
    {
        await PushHelper.PushOtaPage(this, DownloadOtaPageDto.Create(DevicesUpdatesList));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenNetworkDetails(NetworkWithManagementDto item)
    {
        if (item == null)
            return;

        try
        {
            await PushHelper.PushNetworkPage(this, NetworkPageDto.Create(item));
        }
        catch (ConnectivityException e)
        {
            // Only ConnectivityException is caught and reported here. Any other exception from the
            // push goes back to the command.
            await ManageExceptionAsync(e, true, true);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshNetworkList()
    {
        try
        {
            // SetNotBusy sits in the finally block, so the busy state is cleared even when the
            // refresh fails.
            SetBusy();
            await InnerRefreshNetworkList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    protected override async Task Appearing()
    {
        // Any open BLE connection is closed before the list is redrawn. The redraw only updates
        // maintenance flags on the networks already loaded and does not fetch the list again.
        await DisconnectIfNeeded();
        await InnerRedrawNetworkList();
        await base.Appearing();
    }

    private async Task InitPage()
    {
        try
        {
            SetBusy();
            await InnerRefreshNetworkList();
            // DevicesUpdatesList is loaded after the network list. HasFwUpdatesAvailable is then
            // true only when that list has at least one entry.
            DevicesUpdatesList = (await _otaService.GetDevicesUpdates(null)).ToList();
            HasFwUpdatesAvailable = DevicesUpdatesList.SafeAny();
            // The alert is shown only when the download service asks for a notification and at
            // least one update has not been downloaded yet. The notification is marked as done
            // only after the alert has been awaited.
            if (_downloadService.HasToNotifyDownloadFirmwares() && DevicesUpdatesList.SafeAny(x => !x.IsAlreadyDownloaded))
            {
                await DisplayDownloadAvailabilityAlert(DevicesUpdatesList);
                _downloadService.SetDownloadNotified();
            }
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    /// <summary>
    /// Event handlers are async void, so an exception leaving them could not be observed by the
    /// raiser. Each one therefore catches everything and reports it.
    /// </summary>
    private async void OnDownloadCompleted(object sender, DownloadTriggerEventArgs e)
    {
        try
        {
            // The list is reloaded only for downloads with the OTA trigger, and only while the
            // connection service is not disconnected.
            if (e.DownloadTrigger != DownloadTrigger.Ota) return;
            if (ConnectionService.IsDisconnected()) return;

            await InnerRefreshNetworkList();
        }
        catch (Exception exception)
        {
            await ManageExceptionAsync(exception, true, true);
        }
    }

    private async Task DisconnectIfNeeded()
    {
        // A blank or whitespace serial number means no connected device, so no disconnect is
        // attempted.
        var deviceSerialNumber = _bleService.GetConnectedDeviceSerialNumber();

        if (!string.IsNullOrWhiteSpace(deviceSerialNumber))
        {
            // The token source limits how long the disconnect can take. The using declaration
            // disposes it when the method returns.
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            await _bleServiceWrapper.DisconnectAsync(cts);
        }
    }

    private async void CheckForWallboxesUpdates(object sender, StringEventArgs e)
    {
        try
        {
            await InnerCheckForWallboxesUpdates();
        }
        catch (Exception exception)
        {
            await ManageExceptionAsync(exception, true, true);
        }
    }

    private async void OtaAssignedEventHandler(object sender, EventArgs e)
    {
        try
        {
            await InnerCheckForWallboxesUpdates();
        }
        catch (Exception exception)
        {
            await ManageExceptionAsync(exception, true, true);
        }
    }

    private async Task InnerCheckForWallboxesUpdates()
    {
        DevicesUpdatesList = (await _otaService.GetDevicesUpdates(null)).ToList();
        HasFwUpdatesAvailable = DevicesUpdatesList.SafeAny();
    }

    private async Task InnerRedrawNetworkList()
    {
        // If no list has been loaded yet, there is nothing to redraw.
        if (MyNetworks == null)
            return;

        // Awaiting the short delay makes this method return to its caller before the maintenance
        // lookup starts.
        await Task.Delay(1);
        await FillWithMaintenanceInfo(MyNetworks);
    }

    private async void OnNetworkUpdated(object sender, StringEventArgs networkUid)
    {
        try
        {
            SetBusy();
            await InnerRefreshNetworkList();
            await InnerCheckForWallboxesUpdates();
        }
        catch (Exception exception)
        {
            await ManageExceptionAsync(exception, true, true);
        }
        finally
        {
            SetNotBusy();
        }
    }

    private async Task InnerOpenCreateNewNetwork()
    {
        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["MustBeOnlineNetworkCreate"]))
            return;

        await PushHelper.PushNetworkCreate(this, NetworkCreateDto.CreateForInsert());
    }

    private async Task InnerRefreshNetworkList()
    {
        try
        {
            MyNetworks = await GetMyNetworks();
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    private async Task<ObservableCollection<NetworkWithManagementDto>> GetMyNetworks()
    {
        try
        {
            // The list is wrapped in a new ObservableCollection, and maintenance flags are set on
            // it before it is assigned. The view therefore receives it complete.
            var networkList = await _networkService.GetNetworkListAsync(true);
            var networkDtoList = new ObservableCollection<NetworkWithManagementDto>(networkList);
            await FillWithMaintenanceInfo(networkDtoList);

            return networkDtoList;
        }
        catch
        {
            // Any failure, including a network or maintenance lookup error, is passed on to the
            // caller, which reports it. MyNetworks then keeps its previous value.
            throw;
        }
    }

    private async Task FillWithMaintenanceInfo(IEnumerable<NetworkWithManagementDto> networkDtoList)
    {
        // An array is reused as it is; any other sequence is copied into a new array. The elements
        // are the same objects either way, so flags set here show up in the caller's collection.
        var networkWithManagementDtos = networkDtoList as NetworkWithManagementDto[] ?? networkDtoList.ToArray();
        // Every flag is cleared first, so a network whose maintenance is no longer pending does
        // not stay marked. For example, if the local record now matches network B instead of A, A
        // ends up false and B true.
        Array.ForEach(networkWithManagementDtos, x => { x.IsPendingMaintenance = false; });

        var localPending = await _maintenanceService.GetLocalAsync();
        // With no local pending record, every network is left unflagged.
        if (localPending == null)
            return;

        // SingleOrDefault throws if two networks share the Uid. Called from GetMyNetworks, that
        // exception is passed on to its caller.
        var networkWithPendingMaintenance = networkWithManagementDtos.SingleOrDefault(x => x.Uid == localPending.Uid);
        // If no network has the pending record's Uid, all flags stay false.
        if (networkWithPendingMaintenance == null)
            return;

        networkWithPendingMaintenance.IsPendingMaintenance = true;
    }
}
