/*
 * Runs the wizard step where the user picks a network layout: power management, steady power,
 * master/slave or external master. It serves both a wallbox being paired and an existing network
 * being edited. OnNavigatedTo reads the navigation DTO, remembers the starting type, works out
 * which choices are blocked and selects the current one. ChangeSelection then moves a single
 * selection flag and writes the chosen type into the shared Network object. Next validates the
 * choice and then either pushes a follow-up page or, in edit mode, finalizes the maintenance and
 * saves the network and wallboxes. Back restores the starting type before popping.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Dto.OfflineEdit;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class ChooseNetworkLayoutViewModel : BaseViewModel
{
    private readonly INetworkService _networkService;
    private readonly INetworkConfigurationService _networkConfigurationService;
    private readonly IWallboxService _wallboxService;
    private readonly IMaintenanceService _maintenanceService;
    /// <summary>
    /// Makes sure that pressing Next more than once in the external master pairing flow increments
    /// the network's SlaveNumber only once for this instance. The shown code never resets it.
    /// </summary>
    private bool _slaveNumberIncreased;

    /// <summary>
    /// When true, ChangeCurrentSelection ignores every tap, so the layout set on arrival cannot
    /// change.
    /// </summary>
    [ObservableProperty] private bool _blockAllNetworkLayoutChoice;
    [ObservableProperty] private NetworkType[] _networkTypesToBlock;
    [ObservableProperty] private IList<IWallboxDto> _wallboxes;
    [ObservableProperty] private NetworkWallboxDto _pairingWallbox;
    [ObservableProperty] private NetworkDto _network;
    [ObservableProperty]private NetworkUpdateDto _networkUpdateDto;
    /// <summary>
    /// Holds the network type captured in OnNavigatedTo. NavigateBack restores it, and
    /// SetNetworkUpdateParameters compares against it to detect a change.
    /// </summary>
    [ObservableProperty]private NetworkType _oldNetworkType;
    
    /// <summary>
    /// Is false whenever a wallbox is being paired, even if a NetworkUpdateDto was also passed in.
    /// </summary>
    public bool IsEditMode => NetworkUpdateDto is not null && PairingWallbox is null;
    
    /// <summary>
    /// The Select methods set exactly one of these four flags. IsOneWallboxSelected marks power
    /// management and IsOneOrMoreWallboxSelected marks steady power; InnerNext relies on that
    /// mapping.
    /// </summary>
    [ObservableProperty] private bool _isOneWallboxSelected;
    [ObservableProperty] private bool _isOneOrMoreWallboxSelected;
    [ObservableProperty] private bool _isMasterAndSlaveSelected;
    [ObservableProperty] private bool _isExternalMasterSelected;

    /// <summary>
    /// Each flag is computed so that the network's current type is not blocked. The multi-socket
    /// rule in OnNavigatedTo overrides that exemption.
    /// </summary>
    [ObservableProperty] private bool _isMasterAndSlaveBlocked;
    [ObservableProperty] private bool _isSteadyBlocked;
    [ObservableProperty] private bool _isPowerManagementBlocked;
    [ObservableProperty] private bool _isExternalMasterBlocked;

    [RelayCommand]
    private void ChangeSelection(string index)
    {
        // The view passes the index as a string, and int.Parse throws on non-numeric text. 0 is
        // power management, 1 steady power, 2 master/slave and 3 external master; any other number
        // is ignored.
        ChangeCurrentSelection(int.Parse(index));
    }

    /// <summary>
    /// With concurrent executions disabled, the command stays unavailable while a previous Next is
    /// still running, so a double tap cannot push two pages.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        await InnerNext();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Back()
    {
        await NavigateBack();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task LayoutInformation(NetworkType networkType)
    {
        await
            PushHelper.PushLayoutInformation(this,
                LayoutInformationPageDto.Create(networkType));
    }

    /// <summary>
    /// When set, Appearing pops the whole navigation stack back to the root page.
    /// </summary>
    private bool NeedPopToRoot { get; set; } = false;

    public ChooseNetworkLayoutViewModel(ILogger<ChooseNetworkLayoutViewModel> logger, ISendMessages sender,
        IConnectionService connectionService, INetworkService networkService,
        INetworkConfigurationService networkConfigurationService, IWallboxService wallboxService, IMaintenanceService maintenanceService) : base(sender, connectionService, logger)
    {
        _networkService = networkService;
        _networkConfigurationService = networkConfigurationService;
        _wallboxService = wallboxService;
        _maintenanceService = maintenanceService;
    }

    public override async Task NavigateBack()
    {
        // Network is the same object the previous page holds and ChangeCurrentSelection mutates
        // it, so the abandoned choice is undone before returning.
        Network.NetworkAttributeDto.NetworkType = OldNetworkType;
        await Pop(Network);
    }

    public override async Task OnNavigatedTo(object data)
    {
        try
        {
            IsBusy = true;
            // Any data that is not a ChooseNetworkLayoutDto throws here. That error is not caught,
            // because only ConnectivityException is handled below.
            var navigationData = (ChooseNetworkLayoutDto)data;
            Network = navigationData.Network;
            PairingWallbox = navigationData.PairingWallbox;
            NetworkUpdateDto = navigationData.NetworkUpdateDto;
            // Save at creation
            OldNetworkType = Network.NetworkAttributeDto.NetworkType;
            Wallboxes = navigationData.Wallboxes;
            NetworkTypesToBlock = navigationData.Options.NetworkTypesToLockChoice;
            // && binds tighter than ||, so this reads ForceLockingLayoutChoice || (no lock list &&
            // type is not NetworkConfiguration && wallboxes exist). For example, with no lock
            // list, type SteadyPower and two wallboxes, everything is locked; with type
            // NetworkConfiguration this rule locks nothing.
            BlockAllNetworkLayoutChoice = navigationData.Options.ForceLockingLayoutChoice ||
                                          (!NetworkTypesToBlock.SafeAny() &&
                                           Network.NetworkAttributeDto.NetworkType !=
                                           NetworkType.NetworkConfiguration) && Wallboxes.SafeAny();
            // A layout is blocked when it is listed or everything is locked, but never when it is
            // the current type. For example, with everything locked and current type
            // PowerManagementOn, only power management stays selectable.
            IsMasterAndSlaveBlocked = (NetworkTypesToBlock.SafeAny(x => x == NetworkType.BackupMasterSlave) ||
                                       BlockAllNetworkLayoutChoice) &&
                                      Network.NetworkAttributeDto.NetworkType != NetworkType.BackupMasterSlave;
            IsSteadyBlocked = (NetworkTypesToBlock.SafeAny(x => x == NetworkType.SteadyPower) ||
                               BlockAllNetworkLayoutChoice) &&
                              Network.NetworkAttributeDto.NetworkType != NetworkType.SteadyPower;
            IsPowerManagementBlocked = (NetworkTypesToBlock.SafeAny(x => x == NetworkType.PowerManagementOn) ||
                                        BlockAllNetworkLayoutChoice) &&
                                       Network.NetworkAttributeDto.NetworkType != NetworkType.PowerManagementOn;
            IsExternalMasterBlocked = (NetworkTypesToBlock.SafeAny(x => x == NetworkType.ExternalMaster) ||
                                       BlockAllNetworkLayoutChoice) &&
                                      Network.NetworkAttributeDto.NetworkType != NetworkType.ExternalMaster;
            // Urban block all network layout choice
            if (PairingWallbox == null && Wallboxes.FirstOrDefault(o => o.IsMultiSockets()) is not null || PairingWallbox?.Wallbox.IsMultiSockets() == true)
            {
                // The test is (no pairing wallbox and some listed wallbox is multi-socket) or the
                // pairing wallbox is multi-socket. Three layouts are then blocked even if one of
                // them is the current type, which leaves steady power only.
                IsMasterAndSlaveBlocked = true;
                IsPowerManagementBlocked = true;
                IsExternalMasterBlocked = true;
            }

            // Runs after the blocked flags are set. For types outside the four layouts, it also
            // rewrites Network's type to SteadyPower.
            SelectActiveLayout();
        }
        catch (ConnectivityException e)
        {
            // After the error is shown, the page pops and hands Network back unchanged, since
            // OldNetworkType is captured only after the DTO fields are read.
            await ManageExceptionAsync(e, true, true);
            await Pop(Network);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public override Task OnNavigatedBack(object data)
    {
        // Child pages may return an edited NetworkDto, which replaces Network here. OldNetworkType
        // is left alone, so Back still restores the type from the first arrival.
        if (data is NetworkDto network)
        {
            Network = network;
        }

        return base.OnNavigatedBack(data);
    }

    protected override async Task Appearing()
    {
        if (NeedPopToRoot)
        {
            // Page popping is marshalled to the main thread because Appearing may be resumed off
            // it.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await PopToRoot();
            });
        }
    }

    private void SelectActiveLayout()
    {
        switch (Network.NetworkAttributeDto.NetworkType)
        {
            case NetworkType.SteadyPower:
                SelectSteadyPower();
                break;
            case NetworkType.PowerManagementOn:
                SelectPm();
                break;
            case NetworkType.BackupMasterSlave:
                SelectMs();
                break;
            case NetworkType.ExternalMaster:
                SelectExternalMs();
                break;
            default:
                // A network arriving with any other type, for example NetworkConfiguration, is
                // shown and stored as steady power. NavigateBack later puts the original type
                // back.
                SelectSteadyPower();
                Network.NetworkAttributeDto.NetworkType = NetworkType.SteadyPower;
                break;
        }
    }

    private void ChangeCurrentSelection(int selected)
    {
        // A locked page keeps both the selection flags and Network's type exactly as they were set
        // on arrival.
        if (BlockAllNetworkLayoutChoice)
        {
            return;
        }

        switch (selected)
        {
            case 0:
                // A tap on a blocked layout is ignored, leaving the previous selection and type in
                // place.
                if (!IsPowerManagementBlocked)
                {
                    SelectPm();
                    Network.NetworkAttributeDto.NetworkType = NetworkType.PowerManagementOn;
                }

                break;
            case 1:
                if (!IsSteadyBlocked)
                {
                    SelectSteadyPower();
                    Network.NetworkAttributeDto.NetworkType = NetworkType.SteadyPower;
                }

                break;
            case 2:
                if (!IsMasterAndSlaveBlocked)
                {
                    SelectMs();
                    Network.NetworkAttributeDto.NetworkType = NetworkType.BackupMasterSlave;
                }

                break;
            case 3:
                if (!IsExternalMasterBlocked)
                {
                    SelectExternalMs();
                    Network.NetworkAttributeDto.NetworkType = NetworkType.ExternalMaster;
                }

                break;
        }
    }

    private void SelectExternalMs()
    {
        IsOneWallboxSelected = false;
        IsOneOrMoreWallboxSelected = false;
        IsMasterAndSlaveSelected = false;
        IsExternalMasterSelected = true;
    }

    private void SelectMs()
    {
        IsOneWallboxSelected = false;
        IsOneOrMoreWallboxSelected = false;
        IsMasterAndSlaveSelected = true;
        IsExternalMasterSelected = false;
    }

    private void SelectPm()
    {
        IsOneWallboxSelected = true;
        IsOneOrMoreWallboxSelected = false;
        IsMasterAndSlaveSelected = false;
        IsExternalMasterSelected = false;
    }

    private void SelectSteadyPower()
    {
        IsOneWallboxSelected = false;
        IsOneOrMoreWallboxSelected = true;
        IsMasterAndSlaveSelected = false;
        IsExternalMasterSelected = false;
    }

    /// <summary>
    /// Checks the full Wallboxes list, including when only a single wallbox is being paired.
    /// </summary>
    private bool HasNetworkAnyChargyMode2() => Wallboxes.Any(w => w.IsChargyMode2());

    private async Task InnerNext()
    {
        try
        {
            // If network type has been changed, I create a distinct copy of 
            // NetworkUpdateDto, that won't contain the previous network type modifications
            var networkUpdateDto = SetNetworkUpdateParameters();
            // The alert's format arguments are fixed values; nothing in them is derived from
            // Network.
            if (!_networkConfigurationService.IsChosenLayoutValid(Network))
            {
                await DisplayAlert(Localizator.Instance["Error"],
                    string.Format(Localizator.Instance["SupplyThreephaseGridMaxPowerOutOfRangeNetworkType"],
                        Math.Round(4.5, 1),
                        Math.Round(150d),
                        (int)NetworkType.SteadyPower), Localizator.Instance["Ok"]);
                return;
            }

            // Power management is the layout whose selection sets IsOneWallboxSelected.
            var pmSelected = IsOneWallboxSelected;

            if (pmSelected && HasNetworkAnyChargyMode2())
            {
                await DisplayAlert(Localizator.Instance["Error"],
                    Localizator.Instance["ChargyMode2InPMOnModeError"], Localizator.Instance["Ok"]);
                return;
            }

            // Create wallbox
            if (IsMasterAndSlaveSelected)
            {
                // The master/slave and external master branches must return before
                // FillWallboxesOperatingModeWithNetworkLayout, because SetParametersFromNetwork
                // throws for those types.
                await PushNextPageForMasterSlave(networkUpdateDto);
                return;
            }

            if (IsExternalMasterSelected)
            {
                await PushNextPageForExternalMaster(networkUpdateDto);
                return;
            }

            // Reached only for power management or steady power. In pairing mode it sets only the
            // paired wallbox; in edit mode it sets every listed wallbox.
            FillWallboxesOperatingModeWithNetworkLayout();
            if (!IsEditMode)
            {
                // The wb is PM on or Steady Power
                if (pmSelected)
                {
                    // When pairing, power management continues to the power manager page and
                    // steady power continues to the installation page.
                    await PushHelper.PushNetworkPowerManagerPage(this,
                        PowerManagementDto.CreateFromWbAssociation(PairingWallbox));
                    return;
                }

                await PushHelper.PushInstallationPage(this,
                    InstallationPageDto.Create(PairingWallbox));
                return;
            }

            // Update Network in edit mode
            if (Network.NetworkAttributeDto.NetworkType == NetworkType.SteadyPower && Wallboxes.SafeAny())
            {
                // Editing steady power goes through the installation page for a single wallbox.
                // With more than one wallbox a plain Exception is thrown, which the
                // ConnectivityException handler below does not catch.
                if (Wallboxes.Count > 1)
                {
                    throw new Exception();
                }

                await PushHelper.PushInstallationPage(this,
                    InstallationPageDto.Edit(new NetworkWallboxDto(Network, Wallboxes.Single()),
                        networkUpdateDto));
                return;
            }

            // Covers the remaining edit cases: power management, or steady power with no wallboxes
            // listed.
            await UpdateNetworkAndWallboxes(Wallboxes, networkUpdateDto);
        }
        catch (ConnectivityException e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    /// <summary>
    /// Only three-phase grids need the wiring page; otherwise the flow skips straight to the page
    /// after wiring.
    /// </summary>
    private static bool WiringConfigurationNeeded(NetworkDto network) => network.NetworkAttributeDto.GridIsThreePhase;

    private void FillWallboxesOperatingModeWithNetworkLayout()
    {
        if (!IsEditMode)
        {
            SetParametersFromNetwork(PairingWallbox.Wallbox);
            return;
        }

        if (!Wallboxes.SafeAny())
        {
            return;
        }

        foreach (var wb in Wallboxes)
        {
            SetParametersFromNetwork(wb);
        }
    }

    private async Task PushNextPageForExternalMaster(NetworkUpdateDto networkUpdateDto)
    {
        if (!IsEditMode)
        {
            // With an external master, the paired wallbox is always a slave. It takes the next
            // free slave id, and the network's slave count goes up once before the wiring page opens.
            PairingWallbox.Wallbox.WallboxAttribute.OperationgMode = EVSEOperationgMode.Slave;
            PairingWallbox.Wallbox.WallboxAttribute.SlaveId = Wallboxes.GetNextAvailableSlaveId();
            if (!_slaveNumberIncreased)
            {
                PairingWallbox.Network.NetworkAttributeDto.SlaveNumber++;
                _slaveNumberIncreased = true;
            }
            // The phase check uses the pairing wallbox's network, not the Network property.
            if (WiringConfigurationNeeded(PairingWallbox.Network))
            {
                await PushHelper.PushMasterSlaveWiring(this, MasterSlaveWiringDto.Create(PairingWallbox));
            }
            else
            {
                await PushHelper.PushNextPageAfterWiring(this, PairingWallbox, true);
            }

            return;
        }

        // In edit mode external master needs no new slave setup and goes straight to the update
        // decision.
        await UpdateNetworkAndWallboxes(Wallboxes, networkUpdateDto);
    }

    private async Task PushNextPageForMasterSlave(NetworkUpdateDto networkUpdateDto)
    {
        // All returns true on an empty list, so the first wallbox paired into an empty network
        // becomes the master.
        var masterMissing = Wallboxes.All(x => x.WallboxAttribute.OperationgMode != EVSEOperationgMode.Master);
        if (!IsEditMode)
        {
            PairingWallbox.Wallbox.WallboxAttribute.OperationgMode = masterMissing
                ? EVSEOperationgMode.Master
                : EVSEOperationgMode.Slave;

            var alertText = masterMissing ? "NewMasterConfigurationMessage" : "NewSlaveConfigurationMessage";
            await DisplayAlert(
                Localizator.Instance["Warning"],
                Localizator.Instance[alertText],
                Localizator.Instance["Ok"]
            );
        }

        // Otherwise user might not have defined master and won't be able to open configure page
        if (IsEditMode || masterMissing)
        {
            // Edit mode, or pairing the first master, opens the power configuration page so a
            // master gets defined. A pairing slave skips that page.
            await PushHelper.PushMasterSlaveConfigPower(this, MasterSlaveConfigPowerDto.Create(
                                                            Network.CreateDeepCopy(),
                                                            Wallboxes,
                                                            networkUpdateDto,
                                                            PairingWallbox));
            return;
        }

        // Reached only when pairing a slave into a network that already has a master.
        if (WiringConfigurationNeeded(Network))
        {
            await PushHelper.PushMasterSlaveWiring(this, MasterSlaveWiringDto.Create(PairingWallbox));
        }
        else
        {
            await PushHelper.PushNextPageAfterWiring(this, PairingWallbox, true);
        }
    }

    private async Task UpdateNetworkAndWallboxes(IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto)
    {
        // UpdateNeeded picks both the action and, for the BLE case, the wallbox to update. The RPC
        // action deliberately does nothing here.
        var (updateAction, wb) = networkUpdateDto.UpdateNeeded(wallboxes);
        switch (updateAction)
        {
            case NetworkUpdateDto.UpdateAction.TbNetworkUpdate:
                await FinalizeNetwork();
                break;
            case NetworkUpdateDto.UpdateAction.TbNetworkAndWbUpdate:
                await FinalizeNetworkAndWallboxes(wallboxes);
                break;
            case NetworkUpdateDto.UpdateAction.TbNetworkAndWbAndBleUpdate:
                await UpdateWallboxAndGoToSuccessPage(wb);
                break;
            case NetworkUpdateDto.UpdateAction.TbNetworkAndWbAndRpcUpdate:
                // Impossible, check NetworkUpdateDto.UpdateNeeded to see why
                break;
        }
    }

    private async Task FinalizeNetworkAndWallboxes(IList<IWallboxDto> wallboxes)
    {
        // The maintenance is finalized locally before connectivity is checked. When offline, the
        // blocking page is shown and nothing is sent to the services.
        await _maintenanceService.FinalizeLocalMaintenanceAsync(Network, wallboxes);
        if (IsOffline)
        {
            await PushHelper.PushBlockingPage(this,
                BlockingPageDto.CreateForMaintenanceMode());
            return;
        }

        try
        {
            // Wallboxes are updated before the network is saved. If any step throws, the error is
            // logged and the blocking page is shown; earlier wallbox updates are not rolled back
            // and the maintenance record is kept.
            await UpdateWallboxes(wallboxes);
            await SaveNetworkAndGoToRoot();
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            await PushHelper.PushBlockingPage(this,
                BlockingPageDto.CreateForMaintenanceMode());
        }
    }

    private async Task FinalizeNetwork()
    {
        // Same flow as FinalizeNetworkAndWallboxes, but it finalizes and saves only the network.
        await _maintenanceService.FinalizeLocalMaintenanceAsync(Network);
        if (IsOffline)
        {
            await PushHelper.PushBlockingPage(this,
                BlockingPageDto.CreateForMaintenanceMode());
            return;
        }

        try
        {
            await SaveNetworkAndGoToRoot();
        }
        catch (Exception e)
        {
            _logger.LogError("{@Exception}", e);
            await PushHelper.PushBlockingPage(this,
                BlockingPageDto.CreateForMaintenanceMode());
        }
    }

    private async Task UpdateWallboxes(IList<IWallboxDto> wallboxes)
    {
        // Every wallbox should be updated with the right powermanagement parameter
        foreach (var wb in wallboxes)
        {
            // Parameters are set again just before each update, so every wallbox is sent with the
            // type currently on Network.
            SetParametersFromNetwork(wb);
            await _wallboxService.UpdateWallboxAsync(wb);
        }
    }

    private async Task UpdateWallboxAndGoToSuccessPage(IWallboxDto wallbox)
    {
        // DisplayAlert returns true only for the accept button. Answering No leaves the wallbox
        // untouched and stays on this page.
        if (!await DisplayAlert(Localizator.Instance["Warning"],
                Localizator.Instance["YouMustBeConnectedToWbToUpdatePm"], Localizator.Instance["Ok"],
                Localizator.Instance["No"]))
        {
            return;
        }

        // The wallbox is changed in memory only here; the success page receives it together with
        // Network.
        SetParametersFromNetwork(wallbox);
        await PushHelper.PushSuccessPage(this,
            SuccessPageDto.CreateForMaintenanceFromEditNetwork(wallbox, Network));
    }


    private async Task SaveNetworkAndGoToRoot()
    {
        // The maintenance record is deleted only after the network update succeeds, so a failed
        // save leaves it in place for the caller's blocking-page path.
        await _networkService.UpdateNetworkAsync(Network);
        await _maintenanceService.DeleteMaintenanceAsync(Network.Uid);
        await MainThread.InvokeOnMainThreadAsync(PopToRoot);
    }

    private void SetParametersFromNetwork(IWallboxDto wallbox)
    {
        // Dpm is true only for power management. Steady power clears the operating mode; power
        // management zeroes SCCLimit and sets mode Dpm. Any other type throws, so callers must
        // filter out master/slave and external master first.
        wallbox.WallboxAttribute.Dpm = Network.NetworkAttributeDto.NetworkType == NetworkType.PowerManagementOn;
        if (Network.NetworkAttributeDto.NetworkType == NetworkType.SteadyPower)
        {
            wallbox.WallboxAttribute.OperationgMode = EVSEOperationgMode.None;
            return;
        }

        // PM
        if (Network.NetworkAttributeDto.NetworkType == NetworkType.PowerManagementOn)
        {
            wallbox.WallboxAttribute.SCCLimit = 0;
            wallbox.WallboxAttribute.OperationgMode = EVSEOperationgMode.Dpm;
            return;
        }

        // Exception
        throw new Exception($@"Network type inconsistent: {Network.NetworkAttributeDto.NetworkType}");
    }

    private NetworkUpdateDto SetNetworkUpdateParameters()
    {
        // NetworkUpdateDto exists only in edit mode
        if (Network.NetworkAttributeDto.NetworkType == OldNetworkType || NetworkUpdateDto is null)
        {
            return NetworkUpdateDto;
        }

        // Builds from the stored NetworkUpdateDto each time and never assigns it back, so repeated
        // Next presses do not stack changes. For example, a change from steady power to PM yields
        // UpdateNetworkType(PM).UpdateDpm().UpdateWbSccLimit(); master/slave and external master
        // get only the type change.
        var networkUpdateDto = NetworkUpdateDto.UpdateNetworkType(Network.NetworkAttributeDto.NetworkType);
        switch (Network.NetworkAttributeDto.NetworkType)
        {
            //  Steady power
            case NetworkType.SteadyPower:
                // Dpm off
                networkUpdateDto = networkUpdateDto.UpdateDpm();
                break;
            // Pm
            // Steady power and master slave should also update WbSccLimit but it implies one wallbox network
            case NetworkType.PowerManagementOn:
                // Dpm on + wbsccLimit
                networkUpdateDto = networkUpdateDto.UpdateDpm();
                networkUpdateDto = networkUpdateDto.UpdateWbSccLimit();
                break;
        }

        return networkUpdateDto;
    }
}
