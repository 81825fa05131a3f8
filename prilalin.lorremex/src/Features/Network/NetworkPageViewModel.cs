/*
 * Drives the network page: OnNavigatedTo takes the network from NetworkPageDto, records the role
 * and pending maintenance, drops that maintenance when online, and loads the wallboxes. Switching
 * tabs sets one of four selection flags, and the recharges tab loads its sessions only the first
 * time it is shown. The constructor subscribes to the network and wallbox update events;
 * Unsubscribe removes them when the user goes back, leaves the network or deletes it. The
 * wallboxes in AllWallboxes feed the settings visibility and most of the pages pushed from the
 * settings commands.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Services;
using Microsoft.Maui.ApplicationModel;

namespace prilalin.lorremex.Features.Network;

/// <summary>
/// View model of NetworkPage (the class in NetworkViewModel.cs belongs to another product and is
/// left out of the build). Input: NetworkPageDto. Tabs: wallboxes, recharges
/// (NetworkPageViewModel.Recharges.cs), settings and energy.
/// </summary>
public partial class NetworkViewModel : BaseViewModel
{
    /// <summary>
    /// Offer pages of the energy tab (Italy only); no address for them exists elsewhere in the
    /// project, so they follow the vendor placeholders of LanguageService.
    /// </summary>
    private const string PrilalinEnergyUri = "https://vendor.example/it/energy/";
    /// <summary>
    /// Opened in the system browser by OpenEnableSmartTariff; the other constant is opened by
    /// OpenPrilalinEnergy.
    /// </summary>
    private const string EnableSmartTariffUri = "https://vendor.example/it/energy/pod/";

    private readonly INetworkService _networkService;
    private readonly IFavoritesService _favoritesService;
    private readonly IWallboxService _wallboxService;
    private readonly IUserService _userService;
    private readonly IMaintenanceService _maintenanceService;
    private readonly IRfidService _rfidService;
    private readonly IDeviceProfileService _deviceProfileService;
    private readonly IOtaConfigurationService _otaConfigurationService;
    private readonly ICountriesService _countriesService;
    private readonly ISecureStorageHelper _secureStorageHelper;

    /// <summary>
    /// The network from the navigation parameter; the same instance is assigned to NetworkDto, so
    /// changes made on it show through both.
    /// </summary>
    private NetworkWithManagementDto _network;

    [ObservableProperty] private NetworkDto _networkDto;

    /// <summary>
    /// CanAddWallbox depends on the role as well as on the tab.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddWallbox))]
    private bool _isAdmin;

    /// <summary>
    /// Raising DisableContent keeps the locked state of the content in step with this flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisableContent))]
    private bool _isJunkMaintenance;

    /// <summary>
    /// Order matters: TabViewSelectedIndexChanged maps a view index to the tab at that position.
    /// </summary>
    [ObservableProperty] private ObservableCollection<NetworkTabsDto> _tabs;
    [ObservableProperty] private object _selectedItemTab;
    [ObservableProperty] private int _selectedViewIndex;

    /// <summary>
    /// Starts true to match the first tab, which is selected in the constructor.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddWallbox))]
    private bool _isWallboxesSelected = true;

    /// <summary>
    /// Export and download buttons only appear on the recharges tab.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsExportVisible), nameof(IsDownloadVisible))]
    private bool _isRechargesSelected;

    [ObservableProperty] private bool _isSettingsSelected;
    [ObservableProperty] private bool _isEnergySelected;

    /// <summary>
    /// Empty before the first load, so the update handler and the commands can query it before
    /// navigation completes.
    /// </summary>
    [ObservableProperty] private IList<IWallboxDto> _allWallboxes = new List<IWallboxDto>();
    [ObservableProperty] private ObservableCollection<FavoriteEvseDto> _myWallboxes;
    [ObservableProperty] private bool _isRefreshingWallboxList;

    [ObservableProperty] private bool _powerManagerIsVisible;
    [ObservableProperty] private bool _chargingProgrammingIsVisible;
    [ObservableProperty] private bool _canPushSwitchMonoPhaseThreePhase;
    [ObservableProperty] private bool _isCountryItaly;

    /// <summary>
    /// Set by the Wallboxes view to scroll its list.
    /// </summary>
    public Action<int> OnScrollToItem { get; set; }

    public bool CanAddWallbox => IsAdmin && IsWallboxesSelected;

    /// <summary>
    /// A network left in maintenance is locked until the maintenance is dropped, which happens on
    /// opening the page online.
    /// </summary>
    public bool DisableContent => IsJunkMaintenance;

    /// <summary>
    /// Subscriptions are taken here for the life of the view model, until Unsubscribe runs.
    /// </summary>
    public NetworkViewModel(ISendMessages sender, IConnectionService connectionService,
        INetworkService networkService, IFavoritesService favoritesService, IWallboxService wallboxService,
        IUserService userService, IMaintenanceService maintenanceService, IRfidService rfidService,
        IDeviceProfileService deviceProfileService, IOtaConfigurationService otaConfigurationService,
        ICountriesService countriesService, ISecureStorageHelper secureStorageHelper,
        ITelemetryService telemetryService, IReportService reportService)
        : base(sender, connectionService)
    {
        _networkService = networkService;
        _favoritesService = favoritesService;
        _wallboxService = wallboxService;
        _userService = userService;
        _maintenanceService = maintenanceService;
        _rfidService = rfidService;
        _deviceProfileService = deviceProfileService;
        _otaConfigurationService = otaConfigurationService;
        _countriesService = countriesService;
        _secureStorageHelper = secureStorageHelper;
        _telemetryService = telemetryService;
        _reportService = reportService;

        // Only the wallboxes tab starts selected, matching SelectedItemTab below.
        Tabs = new ObservableCollection<NetworkTabsDto>
        {
            new(NetworkTabsDto.EnumNetworkTab.Wallboxes, Localizator.Instance["Wallboxes"], true),
            new(NetworkTabsDto.EnumNetworkTab.Telemetry, Localizator.Instance["Recharges"], false),
            new(NetworkTabsDto.EnumNetworkTab.Settings, Localizator.Instance["Settings"], false),
            new(NetworkTabsDto.EnumNetworkTab.Energy, Localizator.Instance["Energy"], false),
        };
        SelectedItemTab = Tabs[0];

        // The services hold these delegates, so without Unsubscribe they would keep calling and
        // referencing this view model.
        _networkService.OnNetworkUpdated += NetworkUpdatedEventHandler;
        _wallboxService.WallboxUpdated += WallboxUpdatedEventHandler;
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            SetBusy();
            // Any other parameter type throws here and is handled by the catch below.
            var dto = (NetworkPageDto)parameters;
            _network = dto.Network;
            NetworkDto = _network;
            IsAdmin = _network.IamAdmin;
            IsJunkMaintenance = _network.IsPendingMaintenance;
            // Feeds the energy tab, whose entries depend on the network's country.
            IsCountryItaly = CountriesService.IsCountryItaly(_network.NetworkAttributeDto.Country);

            // Offline the network stays locked through DisableContent until the page is opened
            // online.
            if (IsJunkMaintenance && !IsOffline)
            {
                await DropJunkMaintenance();
            }

            // If dropping the maintenance throws, this load is skipped and the error is reported
            // instead.
            await InnerRefreshWallboxList();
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
    /// Pages opened from here (pairing, wallbox, parameters) come back with a result of their own;
    /// whatever it is, the wallboxes may have changed.
    /// </summary>
    public override async Task OnNavigatedBack(object parameters)
    {
        try
        {
            // No busy state here; the list refreshes in the background.
            await InnerRefreshWallboxList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    public override async Task NavigateBack()
    {
        // Handlers are removed before leaving, so no update can reach this page after it is gone.
        Unsubscribe();
        await base.NavigateBack();
    }

    #region Tabs

    [RelayCommand]
    private async Task TabViewSelectedIndexChanged(int selectedViewIndex)
    {
        SelectedViewIndex = selectedViewIndex;
        // Only the chosen tab is marked selected in the header.
        for (var i = 0; i < Tabs.Count; i++)
        {
            Tabs[i].IsSelected = i == selectedViewIndex;
        }

        // An index outside Tabs falls back to the wallboxes tab.
        var tab = Tabs.ElementAtOrDefault(selectedViewIndex)?.Idx ?? NetworkTabsDto.EnumNetworkTab.Wallboxes;
        IsWallboxesSelected = tab == NetworkTabsDto.EnumNetworkTab.Wallboxes;
        IsRechargesSelected = tab == NetworkTabsDto.EnumNetworkTab.Telemetry;
        IsSettingsSelected = tab == NetworkTabsDto.EnumNetworkTab.Settings;
        IsEnergySelected = tab == NetworkTabsDto.EnumNetworkTab.Energy;

        // Leaving the recharges tab ends a selection started there.
        if (!IsRechargesSelected && IsSelectionMode)
        {
            // Leaving the tab clears the selection so it does not come back half-ticked.
            await UndoSelectionAsync();
        }

        if (IsRechargesSelected)
        {
            try
            {
                SetBusy();
                // Without force this returns at once after the first successful load, so switching
                // back keeps the list.
                await LoadTransactionTab();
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
    }

    #endregion

    #region Wallboxes

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshWallboxList()
    {
        try
        {
            await InnerRefreshWallboxList();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Stops the pull-to-refresh spinner on every path.
            IsRefreshingWallboxList = false;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenWallboxDetails(FavoriteEvseDto item)
    {
        // The favorite entry is matched back to the full wallbox by serial number; no match means
        // nothing opens.
        var wallbox = AllWallboxes.FirstOrDefault(x => x.SerialNumber == item?.SerialNumber);
        if (wallbox == null)
            return;

        try
        {
            SetBusy();
            // Update configuration, current user and members are all fetched before the page is
            // pushed; a failure in any of them stops the push.
            var otaConfig = await _otaConfigurationService.GetAsync();
            var currentUser = await _userService.FindUserByEmailAsync();
            var members = await _networkService.GetAllMembersInNetworkAsync(NetworkDto, true);
            await PushHelper.PushWallboxPage(this, WallboxDetailsDto.Create(wallbox, NetworkDto, currentUser, members, otaConfig, IsAdmin));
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
    /// Adding a wallbox starts the pairing wizard, which needs the server.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenCreateNewWallboxPage()
    {
        if (!IsAdmin)
            return;

        // Returns when the user gives up on the connectivity check.
        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["InternetRequired"]))
            return;

        // A copy of the wallbox list is passed to the pairing flow.
        await PushHelper.PushPairIntro(this, PairIntroDto.Create(NetworkDto, AllWallboxes.ToList()));
    }

    private async Task InnerRefreshWallboxList()
    {
        // Offline the service answers from the cache filled by the last online load.
        var wallboxes = (await _networkService.GetManageableWallboxesInNetworkAsync(_network.Uid, IsAdmin))?.ToList()
                        ?? new List<IWallboxDto>();
        AllWallboxes = wallboxes;

        // Sorted by operating mode, then by name, before favorite data is attached.
        var ordered = wallboxes
            .OrderBy(wb => wb.WallboxAttribute.OperationgMode)
            .ThenBy(wb => wb.WallboxAttribute.WallboxName);
        MyWallboxes = new ObservableCollection<FavoriteEvseDto>(await _favoritesService.GetFavouritesEvseInfo(ordered));

        // Called after AllWallboxes is set, because the visibility rules read it.
        SetSettingsVisibility();
    }

    /// <summary>
    /// Settings entries follow the role and the wallboxes: the power manager needs a wallbox
    /// that manages the load, the minimum charging power a network of one three-phase wallbox.
    /// </summary>
    private void SetSettingsVisibility()
    {
        // Example: an admin with two wallboxes, one of them managing the load, sees the power
        // manager.
        PowerManagerIsVisible = IsAdmin && AllWallboxes.Any(x => x.WallboxAttribute.IsDynamicLoadManagementOn);
        ChargingProgrammingIsVisible = IsAdmin;
        // Example: an admin with one three-phase wallbox sees the minimum power entry; with two
        // wallboxes it stays hidden.
        CanPushSwitchMonoPhaseThreePhase = IsAdmin && AllWallboxes.Count == 1 && AllWallboxes[0].WallboxAttribute.EVSEIsThreePhase;
    }

    #endregion

    #region Settings

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task UserList()
    {
        try
        {
            SetBusy();
            // Offline both lists come from the cache of the last online load.
            var members = await _networkService.GetAllMembersInNetworkAsync(NetworkDto, true);
            // A null profile list is treated as empty, which hides card management.
            var rfidProfiles = await _deviceProfileService.GetRfidSupportedDeviceProfilesAsync(true) ?? Array.Empty<string>();
            // Cards are managed only when a wallbox of the network accepts them.
            var showRfid = AllWallboxes.Any(x => x.SerialNumber != null && rfidProfiles.SafeAny(x.SerialNumber.Contains));
            // Network cards are fetched only when card management is shown.
            var rfids = showRfid ? await _rfidService.GetNetworkRfids(NetworkDto.Uid, true) : Enumerable.Empty<RfidDto>();

            await PushHelper.PushNetworkMemberPage(this,
                NetworkMemberPageDto.Create(NetworkDto, AllWallboxes, members, rfids, rfidProfiles, showRfid));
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

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenChargingProgramming()
    {
        try
        {
            SetBusy();
            var otaConfig = await _otaConfigurationService.GetAsync();
            await PushHelper.PushChargingProgrammingPage(this, ChargingProgrammingPageDto.Create(NetworkDto, AllWallboxes, otaConfig));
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

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenNetworkPowerManager()
    {
        // The first wallbox that manages the load is used; the deep copies keep edits on the
        // pushed page off the shown objects.
        var wallbox = AllWallboxes.FirstOrDefault(x => x.WallboxAttribute.IsDynamicLoadManagementOn);
        if (wallbox == null)
            return;

        await PushHelper.PushNetworkPowerManagerPage(this,
            PowerManagementDto.CreateFromNetworkConfiguration(new NetworkWallboxDto(NetworkDto.CreateDeepCopy(), wallbox.CreateDeepCopy())));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task EditMinChargePower()
    {
        // Repeats the visibility rule, which also guarantees that AllWallboxes holds exactly one
        // wallbox for the index below.
        if (!CanPushSwitchMonoPhaseThreePhase)
            return;

        await PushHelper.PushSwitchMonoPhaseThreePhasePage(this,
            SwitchMonoPhaseThreePhaseDto.Create(AllWallboxes[0].CreateDeepCopy(), NetworkDto));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenNetworkParameters()
    {
        // The page is opened with the full network object, not only NetworkDto.
        await PushHelper.PushNetworkParametersPage(this, NetworkPageDto.Create(_network));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenNetworkDetails()
    {
        try
        {
            SetBusy();
            var attributes = NetworkDto.NetworkAttributeDto;
            var user = await _userService.FindUserByEmailAsync();
            // With no country set the raw value is shown instead of a translated name.
            var country = string.IsNullOrWhiteSpace(attributes.Country)
                ? null
                : await _countriesService.GetCountryByDefaultName(attributes.Country, user.UserAttribute.Language);

            // Zone names come from the server; offline the zone id is shown as it is.
            var timeZone = attributes.TimeZone;
            // Zone names need the server, so they are looked up only when online.
            if (!IsOffline && !string.IsNullOrWhiteSpace(timeZone))
            {
                var timeZones = await _countriesService.GetTimeZones(timeZone);
                // The matching zone's display name, or the stored id when none matches.
                timeZone = timeZones.TimeZones?.FirstOrDefault(x => x.Id == attributes.TimeZone)?.DisplayName ?? timeZone;
            }

            await PushHelper.PushNetworkDetailsPage(this, NetworkDetailsPageDto.Create(NetworkDto,
                country?.TranslatedName ?? attributes.Country, timeZone, IsAdmin, AllWallboxes));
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

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task DeleteMeFromNetwork()
    {
        // Leaving the network needs the server, so it is refused without a connection.
        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["InternetRequired"]))
            return;

        var question = string.Format(Localizator.Instance["LeaveNetworkConfirmation"], NetworkDto.NetworkAttributeDto.DisplayName);
        if (!await DisplayAlert(Localizator.Instance["LeaveTheNetwork"], question, Localizator.Instance["Yes"], Localizator.Instance["No"]))
            return;

        try
        {
            SetBusy();
            var email = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var members = await _networkService.GetAllMembersInNetworkAsync(NetworkDto);
            // Emails are compared ignoring case.
            var me = members.FirstOrDefault(x => string.Equals(x.User.Email, email, StringComparison.OrdinalIgnoreCase));
            // If the user is not found among the members, nothing is removed; finally clears the
            // busy state.
            if (me == null)
                return;

            // The last admin would leave the network without anyone to manage it.
            if (me.IsLastAdmin)
            {
                // The busy state is cleared first so the alert is not covered.
                SetNotBusy();
                await DisplayAlert(Localizator.Instance[LocConsts.Warning], Localizator.Instance[LocConsts.CannotDeleteYourselfFromNetwork], Localizator.Instance[LocConsts.Ok]);
                return;
            }

            // Removal comes first; only after it succeeds are the handlers removed and the page
            // stack popped.
            await _networkService.RemoveMemberFromNetworkAsync(me);
            SetNotBusy();
            Unsubscribe();
            await PopToRoot();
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

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task DeleteNetwork()
    {
        if (!IsAdmin)
            return;

        if (!await CheckIsConnectedWithRetryAlert(Localizator.Instance["InternetRequired"]))
            return;

        var question = string.Format(Localizator.Instance["DeleteNetworkConfirmation"], NetworkDto.NetworkAttributeDto.DisplayName);
        if (!await DisplayAlert(Localizator.Instance["DeleteNetwork"], question, Localizator.Instance["Yes"], Localizator.Instance["No"]))
            return;

        try
        {
            SetBusy();
            // Deletion goes to the server; on failure the page stays open with its subscriptions.
            await _networkService.DeleteNetworkAsync(NetworkDto.Uid);
            SetNotBusy();
            Unsubscribe();
            await PopToRoot();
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

    #endregion

    #region Energy

    /// <summary>
    /// The popup saves a copy of the network; the saved cost arrives through OnNetworkUpdated.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ShowUpdateCostPopup()
    {
        if (!IsAdmin)
            return;

        // The popup edits a copy, so the shown network changes only when the update event brings
        // the saved version.
        await PushHelper.ShowEditNetworkCostPopup(this, NetworkDto.CreateDeepCopy());
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenSupportPage()
    {
        // The support page is opened with the flag set to true.
        await PushHelper.PushSupportPage(this, SupportPageDto.Create(true));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenEnableSmartTariff()
    {
        await OpenUri(EnableSmartTariffUri);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task OpenPrilalinEnergy()
    {
        await OpenUri(PrilalinEnergyUri);
    }

    private async Task OpenUri(string uri)
    {
        try
        {
            // Failures to open the browser go through the common exception handling.
            await Browser.OpenAsync(uri);
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    #endregion

    #region Events and maintenance

    /// <summary>
    /// Called only from OnNavigatedTo and only when online.
    /// </summary>
    private async Task DropJunkMaintenance()
    {
        // Same order as the network parameters page: local record first, then the server lock.
        await _maintenanceService.JunkLocalMaintenanceAsync(NetworkDto);
        await _maintenanceService.DeleteMaintenanceAsync(NetworkDto.Uid);
        // Both the network object and the bound flag are cleared, unlocking the content.
        _network.IsPendingMaintenance = false;
        IsJunkMaintenance = false;
    }

    /// <summary>
    /// Async void event handler: every exception is handled here. The server copy replaces the
    /// shown attributes, so name, cost and eco settings follow every save.
    /// </summary>
    private async void NetworkUpdatedEventHandler(object sender, StringEventArgs e)
    {
        // Events for other networks, updates arriving before navigation and offline updates are
        // ignored.
        if (_network == null || e.Value != _network.Uid || IsOffline)
            return;

        try
        {
            var updated = await _networkService.GetNetworkByUid(e.Value);
            // A null answer leaves the shown network unchanged.
            if (updated == null)
                return;

            // Only attributes and counters are replaced; the rest of the network object is kept.
            _network.NetworkAttributeDto = updated.NetworkAttributeDto;
            _network.NetworkCountersDto = updated.NetworkCountersDto;
            IsCountryItaly = CountriesService.IsCountryItaly(updated.NetworkAttributeDto.Country);
        }
        catch (Exception exception)
        {
            await ManageExceptionAsync(exception, true, true);
        }
    }

    /// <summary>
    /// Async void event handler; RefreshWallboxList handles its own exceptions.
    /// </summary>
    private async void WallboxUpdatedEventHandler(object sender, StringEventArgs e)
    {
        // Only updates to a wallbox of this network trigger a reload.
        if (!AllWallboxes.Any(x => x.SerialNumber == e.Value))
            return;

        // Calls the method directly rather than the command, so the command's concurrency guard
        // does not apply.
        await RefreshWallboxList();
    }

    private void Unsubscribe()
    {
        // Removes the same delegates added in the constructor.
        _networkService.OnNetworkUpdated -= NetworkUpdatedEventHandler;
        _wallboxService.WallboxUpdated -= WallboxUpdatedEventHandler;
    }

    #endregion
}
