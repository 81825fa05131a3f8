/*
 * Runs the favorites screen. It loads the user's favorite wallboxes, turns them into
 * FavoriteEvseDto items sorted by serial number in MyWallboxes, and then fills in each socket's
 * live state in the background. Appearing first closes any BLE connection and then runs InitPage,
 * whose checks on app version, offline edits and maintenance stage may push a blocking page
 * instead of loading. Every fetch of favorites goes through InnerRefreshWallboxList, reached from
 * the refresh command, from service events and from connectivity changes. Setting MyWallboxes to a
 * new collection runs OnMyWallboxesChanged, so each new list also starts a fresh round of
 * socket-status queries.
 */
using System.Collections.ObjectModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Extensions;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.repositories.Maintenance.Models;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.Shells;
using Microsoft.Extensions.Logging;
using ChargeSessionDto = prilalin.lorremex.common.Dtos.ChargeSessionDto;

namespace prilalin.lorremex.Features.Favorites;

public partial class FavoritesViewModel : BaseViewModel
{
    private readonly IFavoritesService _favoritesService;
    private readonly IBleService _bleService;
    private readonly IBleServiceWrapper _bleServiceWrapper;
    private readonly IWallboxService _wallboxService;
    private readonly ISocketService _socketService;
    private readonly IOTAService _otaService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly INetworkService _networkService;
    private readonly IOfflineEditService _offlineEditService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly ISecureStorageHelper _secureStorageHelper;
    private readonly IUserService _userService;
    private readonly IMapper _mapper;
    private readonly IOtaConfigurationService _otaConfigurationService;
    /// <summary>
    /// Last NetworkAccess seen by OnConnectivityChange, compared with the next event so that a
    /// repeated Internet notification does not reload the list.
    /// </summary>
    private Microsoft.Maui.Networking.NetworkAccess _lastConnectivityStatus;

    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// Setting the generated MyWallboxes property to a different instance runs
    /// OnMyWallboxesChanged, which starts the socket-state load, so the code replaces the whole
    /// collection instead of editing it.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<FavoriteEvseDto> _myWallboxes;
    /// <summary>
    /// Replaced on each GetMyWallboxes call and searched by serial number there and in
    /// OpenWallboxDetails to reach each favorite's Wallbox, Network and IsAdmin values.
    /// </summary>
    private IList<FavoritesDto> _favoritesWallboxes; // it is the raw data from the api
    
    /// <summary>
    /// Stores the services and subscribes to their events immediately, so events can trigger
    /// reloads before the page first appears; the third base argument is passed as null.
    /// </summary>
    public FavoritesViewModel(IFavoritesService favoritesService,
        IBleService bleService,
        IBleServiceWrapper bleServiceWrapper,
        ISendMessages sender,
        IConnectionService connectionService,
        IWallboxService wallboxService,
        ISocketService socketService,
        IOTAService otaService,
        IAppConfigurationService appConfigurationService,
        IOtaConfigurationService otaConfigurationService,
        INetworkService networkService,
        IOfflineEditService offlineEditService,
        IUserService userService,
        IMaintenanceService maintenanceService,
        ISecureStorageHelper secureStorageHelper,
        IMapper mapper) : base(sender, connectionService, null)
    {
        HasBackButton = false;
        _favoritesService = favoritesService;
        _bleService = bleService;
        _bleServiceWrapper = bleServiceWrapper;
        _wallboxService = wallboxService;
        _socketService = socketService;
        _otaService = otaService;
        _appConfigurationService = appConfigurationService;
        _networkService = networkService;
        _offlineEditService = offlineEditService;
        _maintenanceService = maintenanceService;
        _otaConfigurationService = otaConfigurationService;
        _userService = userService;
        _mapper = mapper;
        _secureStorageHelper = secureStorageHelper;

        SubscribeEvents();
    }

    /// <summary>
    /// Routes each service event to a handler that ends in InnerRefreshAsync; only the
    /// wallbox-updated and local-wallbox-deleted events pass a serial number that can filter the
    /// reload.
    /// </summary>
    private void SubscribeEvents()
    {
        _wallboxService.WallboxFavoriteChanged += WallboxFavoriteChangedEventHandler;
        _wallboxService.WallboxUpdated += WallboxUpdateEventHandler;
        _otaService.OnDownloadCompleted += DownloadCompletedEventHandler;
        _networkService.OnNetworkMembersUpdated += NetworkMembersUpdatedEventHandler;
        _wallboxService.LocalWallboxDeleted += NetworkWallboxRemovedEventHandler;
    }
    
    /// <summary>
    /// AllowConcurrentExecutions = false keeps the generated command from starting a second refresh
    /// while one is still awaiting.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshWallboxList()
    {
        try
        {
            SetBusy();

            await InnerRefreshWallboxList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            SetNotBusy();
            // Cleared in finally so the refreshing state does not stay true after an error.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Opens details for a tapped item by matching its SerialNumber against the raw favorites,
    /// because WallboxDetailsDto.Create takes the raw Wallbox, Network and IsAdmin values; a null
    /// item or no match pushes nothing.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenWallboxDetails(FavoriteEvseDto item)
    {
        if (item == null)
        {
            return;
        }
        
        OtaConfigurationDto otaConfig;

        try
        {
            SetBusy();

            otaConfig = await _otaConfigurationService.GetAsync();
            var currentUser = await _userService.FindUserByEmailAsync();

            if (_favoritesWallboxes != null)
            {
                var favorite = _favoritesWallboxes.FirstOrDefault(o => o.Wallbox.SerialNumber == item.SerialNumber);
                if (favorite != null)
                {
                    await PushHelper.PushWallboxPage(this, WallboxDetailsDto.Create(favorite.Wallbox, favorite.Network, otaConfig, currentUser, favorite.IsAdmin));
                }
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
    /// InnerRefreshAsync wraps the reload in its own try/catch, since an exception in an async void
    /// handler cannot be awaited by the code raising the event.
    /// </summary>
    private async void NetworkWallboxRemovedEventHandler(object? sender, StringEventArgs serialNumber)
    {
        await InnerRefreshAsync(serialNumber.Value);
    }

    private async void WallboxUpdateEventHandler(object? sender, StringEventArgs serialNumber)
    {
        await InnerRefreshAsync(serialNumber.Value);
    }

    /// <summary>
    /// Reloads the favorites unless a serial number is given and that wallbox is not in
    /// MyWallboxes; without a serial number it reloads unconditionally. Example: an update for SN3
    /// while the list holds SN1 and SN2 is dropped.
    /// </summary>
    private async Task InnerRefreshAsync(string? serialNumber = null)
    {
        try
        {
            if (!string.IsNullOrEmpty(serialNumber) && NotRelevantUpdate(serialNumber))
            {
                return;
            }

            await InnerRefreshWallboxList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    /// <summary>
    /// Favorite, OTA-download and network-member events pass no serial number, so each one triggers
    /// a full reload.
    /// </summary>
    private async void WallboxFavoriteChangedEventHandler(object? sender, StringEventArgs e)
    {
        await InnerRefreshAsync();
    }

    private async void DownloadCompletedEventHandler(object? sender, EventArgs serialNumber)
    {
        await InnerRefreshAsync();
    }

    private async void NetworkMembersUpdatedEventHandler(object? sender, StringEventArgs e)
    {
        await InnerRefreshAsync();
    }

    /// <summary>
    /// Reloads on connectivity changes only while the tab shell is the main page and the app is
    /// online.
    /// </summary>
    protected override async void OnConnectivityChange(Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        try
        {
            _logger.LogDebug("OnConnectivityChange");

            if (Application.Current.MainPage is not TabsShell)
            {
                _logger.LogDebug("OnConnectivityChange not executed");
                return;
            }

            // The status is still recorded while offline, so when a later event finds the app
            // online it differs from the recorded value and the list is reloaded.
            if (IsOffline)
            {
                //we are going offline, cannot refresh wallbox list from server
                _lastConnectivityStatus = e.NetworkAccess;
                return;
            }

            // Skips only a repeat of Internet: Internet after Internet returns here, while
            // Internet after ConstrainedInternet reloads.
            if (_lastConnectivityStatus == e.NetworkAccess && e.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                return;
            }

            _lastConnectivityStatus = e.NetworkAccess;

            await InnerRefreshWallboxList();
        }
        catch (Exception exEvt)
        {
            await ManageExceptionAsync(exEvt, true, true);
        }
    }

    /// <summary>
    /// Order matters: any BLE connection is closed before InitPage loads data, and the base
    /// Appearing runs last.
    /// </summary>
    protected override async Task Appearing()
    {
        await DisconnectIfNeeded();

        await InitPage();

        await base.Appearing();
    }

    /// <summary>
    /// A non-blank connected serial number means a BLE device is still connected; the disconnect is
    /// bounded by a token that cancels after the default timeout and is disposed afterwards.
    /// </summary>
    private async Task DisconnectIfNeeded()
    {
        if (!string.IsNullOrWhiteSpace(_bleService.GetConnectedDeviceSerialNumber()))
        {
            using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
            await _bleServiceWrapper.DisconnectAsync(cts);
        }
    }

    /// <summary>
    /// Runs the entry checks in order, and each one that returns true has already navigated away,
    /// so loading stops. A junk maintenance network only warns and continues, while a finalized one
    /// pushes the maintenance blocking page. Busy is set just before loading but cleared in finally
    /// on every path.
    /// </summary>
    private async Task InitPage()
    {
        try
        {
            _logger.LogDebug("InitPage");

            if (await IsAppVersionTooOldToBeUsed())
            {
                return;
            }

            if (await HasPendingOfflineUpdates())
            {
                return;
            }

            if (await HasJunkMaintenanceNetwork())
            {
                await DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["JunkMaintenanceNetworkAlertFavorites"], 
                    Localizator.Instance["Ok"]);
            }

            if (await HasFinalizedMaintenanceNetwork())
            {
                await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForMaintenanceMode());
                return;
            }

            SetBusy();

            await InnerRefreshWallboxList();

            await ShowPopupInfoIfNeeded();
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
    /// True only when a local maintenance record exists and its stage is Finalized; a null record
    /// gives false.
    /// </summary>
    private async Task<bool> HasFinalizedMaintenanceNetwork()
    {
        var maintenance = await _maintenanceService.GetLocalAsync();
        return maintenance is { Stage: MaintenanceStage.Finalized };
    }

    /// <summary>
    /// The info popup is skipped offline and shown only when CanShowInfo allows it, using the popup
    /// data it returns.
    /// </summary>
    private async Task ShowPopupInfoIfNeeded()
    {
        if (IsOffline)
        {
            return;
        }

        var (showApp, infoPopup) = await _appConfigurationService.CanShowInfo();
        if (!showApp)
        {
            return;
        }

        await PushHelper.ShowInfoPagePopup(this, infoPopup);
    }

    /// <summary>
    /// Same pattern as HasFinalizedMaintenanceNetwork, but for the Junk stage.
    /// </summary>
    private async Task<bool> HasJunkMaintenanceNetwork()
    {
        var maintenance = await _maintenanceService.GetLocalAsync();
        return maintenance is { Stage: MaintenanceStage.Junk };
    }

    /// <summary>
    /// Returns false when nothing is pending. When online, it pushes the local edits through
    /// UpdateTbFromAllLocal and lets loading continue. When offline, it pushes a blocking page and
    /// returns true; if both kinds of edit are pending, wallbox mode takes precedence.
    /// </summary>
    private async Task<bool> HasPendingOfflineUpdates()
    {
        var hasPendingNetworksUpdates = await _offlineEditService.HasPendingNetworkUpdates();
        var hasPendingWallboxesUpdates = await _offlineEditService.HasPendingWallboxesUpdates();

        if (!hasPendingWallboxesUpdates && !hasPendingNetworksUpdates)
        {
            return false;
        }

        if (!IsOffline)
        {
            await _offlineEditService.UpdateTbFromAllLocal();
            return false;
        }

        if (hasPendingWallboxesUpdates)
        {
            await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForOfflineMode(OfflineOperatingMode.Wallbox));
        }
        else
        {
            await PushHelper.PushBlockingPage(this, BlockingPageDto.CreateForOfflineMode(OfflineOperatingMode.Network));
        }

        return true;
    }

    /// <summary>
    /// Returning from another page redraws the existing items instead of fetching favorites again.
    /// </summary>
    public override async Task OnNavigatedBack(object? data)
    {
        try
        {
            await InnerRedrawWallboxList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    /// <summary>
    /// A null list falls back to a full fetch. Otherwise the same items are copied into a new
    /// collection, so MyWallboxes changes instance and OnMyWallboxesChanged reloads socket states
    /// without fetching favorites.
    /// </summary>
    private async Task InnerRedrawWallboxList()
    {
        if (MyWallboxes == null)
        {
            await InnerRefreshWallboxList(); 
            return;
        }

        await Task.Delay(1);
        var list = MyWallboxes.ToList();
        MyWallboxes = new ObservableCollection<FavoriteEvseDto>(list);
    }

    /// <summary>
    /// Replacing MyWallboxes with a new collection is what starts the socket-state reload in
    /// OnMyWallboxesChanged.
    /// </summary>
    private async Task InnerRefreshWallboxList()
    {
        var wallboxList = await GetMyWallboxes();
        MyWallboxes = new ObservableCollection<FavoriteEvseDto>(wallboxList);
    }

    /// <summary>
    /// Fetches favorites for the stored user email, keeps the raw list in _favoritesWallboxes, and
    /// maps each Wallbox to a FavoriteEvseDto marked as a favorite. On error it reports the
    /// exception and returns null.
    /// </summary>
    private async Task<IList<FavoriteEvseDto>> GetMyWallboxes()
    {
        try
        {
            var email = await _secureStorageHelper.GetCurrentUserEmailAsync();

            _favoritesWallboxes = await _favoritesService.GetFavourites(email);
            IList<FavoriteEvseDto> favoriteEvses = new List<FavoriteEvseDto>();
            
            if (_favoritesWallboxes != null && _favoritesWallboxes.Count > 0)
            {
                foreach (var item in _favoritesWallboxes)
                {
                    var favoriteEvse = _mapper.Map<FavoriteEvseDto>(item.Wallbox);
                    favoriteEvse.IsFavorite = true;
                    
                    favoriteEvses.Add(favoriteEvse);
                }

                // IsMasterSlaveManaged comes from the network type of the raw favorite with the
                // same serial number, found with First.
                foreach (var item in favoriteEvses)
                {
                    item.IsMasterSlaveManaged = _favoritesWallboxes.First(o=>o.Wallbox.SerialNumber == item.SerialNumber).Network.NetworkAttributeDto.NetworkType.IsMasterSlaveManaged();
                }
                
                // Orders by SerialNumber with the default string comparer, so SN20, SN3 and SN10
                // become SN10, SN20 and SN3.
                var sortedFavorites = new List<FavoriteEvseDto>();
                sortedFavorites.AddRange(favoriteEvses.OrderBy(x => x.SerialNumber));

                return sortedFavorites;
            }
  
            // A null or empty API result gives an empty list, not null.
            return favoriteEvses;
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
            return null;
        }
    }

    /// <summary>
    /// When the configuration service reports this version as old, the update page is pushed
    /// modally and true stops InitPage.
    /// </summary>
    private async Task<bool> IsAppVersionTooOldToBeUsed()
    {
        string version = AppVersionHelper.GetVersionString;
        if (!await _appConfigurationService.AppVersionIsOld(version))
        {
            return false;
        }

        await PushHelper.PushModalUpdateAppVersionPage(this);
        return true;
    }

    /// <summary>
    /// True means skip the reload: either the list is empty, or no item has that serial number.
    /// </summary>
    private bool NotRelevantUpdate(string serialNumber)
    {
        if (MyWallboxes.SafeAny() == false)
        {
            return true;
        }

        return MyWallboxes.Any(x => x.SerialNumber == serialNumber) == false;
    }
    
    /// <summary>
    /// Loads live socket state for a new collection on a background task, so the setter returns at
    /// once and nothing awaits the work.
    /// </summary>
    partial void OnMyWallboxesChanged(ObservableCollection<FavoriteEvseDto> value)
    {
        if (value != null)
        {
            Task.Run(async () =>
            { 
                try
                {
                    var hasMoreSockets = false;

                    // Clears both state fields on every item first, so stale states are not shown
                    // while the queries run.
                    MyWallboxes.ToList().ForEach(x =>
                    {
                        x.EvseStateVerboseDtoLeft = null;
                        x.EvseStateVerboseDtoRight = null;
                    });

                    foreach (var wb in value!)
                    {
                        var idx = -1;
                        hasMoreSockets = wb.IsMultiSockets();
                        // IndexOf gives -1 when wb is not in the current MyWallboxes, such as
                        // after MyWallboxes was replaced by a collection without it; then nothing
                        // is written for that wallbox.
                        idx = MyWallboxes.IndexOf(wb);

                        // Visits Left and then Right, the two sockets a charger can have.
                        for (var socket = Sockets.Left; socket <= Sockets.Right; socket++)
                        {
                            // A single-socket wallbox visits only Left.
                            if (hasMoreSockets == false && socket != Sockets.Left)
                            {
                                break;
                            }

                            try
                            {
                                if (idx >= 0)
                                {
                                    var socRemInfo = await _socketService.GetSocketRemoteInfoAsync(wb.SocketSerialNumber(socket), true, false);
                                    // Only a multi-socket wallbox fills the Left fields. A
                                    // single-socket wallbox's Left socket goes to the Right fields
                                    // because hasMoreSockets is false. Example: a multi-socket
                                    // wallbox sets Left and then Right, while a single-socket one
                                    // sets Right once.
                                    if (socket == Sockets.Left & hasMoreSockets)
                                    {
                                        MyWallboxes[idx].EvseStateVerboseDtoLeft =
                                            new EvseStateVerboseDto(socRemInfo.EvseState, socRemInfo.EVSESuspensionReason,
                                                socRemInfo.EVSESystemError);
                                        MyWallboxes[idx].ChargeSessionDtoLeft = socRemInfo.ChargeSessionDto;
                                    }
                                    else
                                    {
                                        MyWallboxes[idx].EvseStateVerboseDtoRight =
                                            new EvseStateVerboseDto(socRemInfo.EvseState, socRemInfo.EVSESuspensionReason,
                                                socRemInfo.EVSESystemError);
                                        MyWallboxes[idx].ChargeSessionDtoRight = socRemInfo.ChargeSessionDto;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (idx >= 0)
                                {
                                    if (socket == Sockets.Left & hasMoreSockets)
                                    {
                                        // A wallbox-not-active error shows the DifferentNetwork
                                        // state and any other error clears the state; the charge
                                        // session is cleared either way, using the same Left/Right
                                        // choice as the success path.
                                        if (ex.IsWallBoxIsNotActiveException())
                                        {
                                            MyWallboxes[idx].EvseStateVerboseDtoLeft =
                                                new EvseStateVerboseDto(EVSEState.DifferentNetwork);
                                        }
                                        else
                                        {
                                            MyWallboxes[idx].EvseStateVerboseDtoLeft = null;
                                        }

                                        MyWallboxes[idx].ChargeSessionDtoLeft = null;
                                    }
                                    else
                                    {
                                        if (ex.IsWallBoxIsNotActiveException())
                                        {
                                            MyWallboxes[idx].EvseStateVerboseDtoRight =
                                                new EvseStateVerboseDto(EVSEState.DifferentNetwork);
                                        }
                                        else
                                        {
                                            MyWallboxes[idx].EvseStateVerboseDtoRight = null;
                                        }

                                        MyWallboxes[idx].ChargeSessionDtoRight = null;
                                    }
                                }

                                // Each socket failure is reported on its own, and the loop moves
                                // on to the next socket and wallbox.
                                await ManageExceptionAsync(ex, false, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-socket block, such as while clearing
                    // states, since nothing awaits this task.
                    await ManageExceptionAsync(ex, false, true);
                }
            });
        }
    }
}
