/*
 * View model for a segmented control that switches a wallbox between standard, self-consumption
 * and scheduled charging. The constructor stores a snapshot of the wallbox, its network and
 * connection flags. Field initializers pull the current page's base view model and the services
 * from the app container. Whenever the authorizations DTO is set, its change hook recomputes the
 * grid column and span of each of the three chips. Each relay command checks and warns before
 * calling UpdateChargingModeSelectedAsync, which applies the mode over BLE or the network API. On
 * success it refetches the authorizations, which lays out the chips again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.services.Resources;
using System.Diagnostics.CodeAnalysis;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.Features.Wallbox.Details.ToggleEcoChainOfResponsability;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;

public partial class ChargingModeSegmentedControlViewModel : ObservableObject
{
    /// <summary>
    /// Charging state of the charger; its IsCharging result drives the confirmation prompt in
    /// Standard and the BLE-only block in SelfConsumption and Scheduled.
    /// </summary>
    [ObservableProperty]
    private EVSEState _evseState;

    /// <summary>
    /// When true and the base view model is not offline, mode changes go through the BLE toggle
    /// chain. It also selects BLE or RPC compatibility when authorizations are refetched.
    /// </summary>
    [ObservableProperty]
    private bool _isConnectedBle;

    /// <summary>
    /// Enables the network API path in UpdateChargingModeSelectedAsync when the BLE path is not
    /// taken.
    /// </summary>
    [ObservableProperty]
    private bool _deviceAndWallboxAreOnline;

    /// <summary>
    /// Only consulted when neither BLE nor the network path is available; false yields the
    /// CannotSetEcoIfDeviceIsNotActive alert.
    /// </summary>
    [ObservableProperty]
    private bool _wallBoxIsActive;

    /// <summary>
    /// NotNull tells the nullability analyzer the getter does not return null, though the field
    /// type stays nullable.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private NetworkDto? _networkDto;

    [ObservableProperty]
    [NotNull]
    private IWallboxDto? _wallboxDto;

    /// <summary>
    /// Assigned nowhere in the code shown; it stays false unless set from outside.
    /// </summary>
    [ObservableProperty]
    private bool _isChargingModeManaged;

    /// <summary>
    /// Source of both the chip layout and the per-mode activation rules; replacing it through the
    /// generated setter runs OnWallBoxCommandAuthorizationsDtoChanged.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private SocketCommandAuthorizationsDto? _wallBoxCommandAuthorizationsDto;
    /// <summary>
    /// Represents the Grid.Column on which the Scheduled chip is placed
    /// </summary>
    [ObservableProperty]
    private int _scheduleCol;
    
    /// <summary>
    /// Represents the Grid.ColumnSpan of the Scheduled chip.
    /// </summary>
    [ObservableProperty]
    private int _scheduleColSpan;

    /// <summary>
    /// Represents the Grid.Column on which the SelfConsumption chip is placed.
    /// </summary>
    [ObservableProperty]
    private int _selfConsumptionCol;
    
    /// <summary>
    /// Represents the Grid.ColumnSpan of the SelfConsumption chip.
    /// </summary>
    [ObservableProperty]
    private int _selfConsumptionColSpan;
    
    /// <summary>
    /// Represents the Grid.Column on which the Standard chip is placed.
    /// </summary>
    [ObservableProperty]
    private int _standardCol;

    /// <summary>
    /// Represents the Grid.ColumnSpan of the Standard chip.
    /// </summary>
    [ObservableProperty]
    private int _standardColSpan;

    /// <summary>
    /// Captured from the page shown when this object is built. The cast throws if that binding
    /// context is not a BaseViewModel. It supplies busy state, the IsOffline flag and exception
    /// handling.
    /// </summary>
    private readonly BaseViewModel _baseVm =
        (BaseViewModel)Shell.Current.CurrentPage.BindingContext;

    /// <summary>
    /// Resolved from the app's service provider during field initialization, before the constructor
    /// body runs; GetRequiredService throws if the service is not registered.
    /// </summary>
    private readonly ISocketService _socketService =
        IPlatformApplication.Current!.Services.GetRequiredService<ISocketService>();

    private readonly INetworkService _networkService =
        IPlatformApplication.Current!.Services.GetRequiredService<INetworkService>();

    private readonly IBleServiceWrapper _bleServiceWrapper =
        IPlatformApplication.Current!.Services.GetRequiredService<IBleServiceWrapper>();

    private readonly ILogger<ChargingModeSegmentedControlViewModel> _logger =
        IPlatformApplication.Current!.Services.GetRequiredService<ILogger<ChargingModeSegmentedControlViewModel>>();

    /// <summary>
    /// Every argument is copied into an observable property, so each generated change notification
    /// fires once during construction.
    /// </summary>
    public ChargingModeSegmentedControlViewModel(
        SocketCommandAuthorizationsDto wallBoxCommandAuthorizationsDto,
        EVSEState evseState,
        bool isConnectedBle,
        bool deviceAndWallboxAreOnline,
        bool wallBoxIsActive,
        NetworkDto networkDto,
        IWallboxDto wallboxDto)
    {
        DeviceAndWallboxAreOnline = deviceAndWallboxAreOnline;
        WallBoxIsActive = wallBoxIsActive;
        NetworkDto = networkDto;
        WallboxDto = wallboxDto;
        IsConnectedBle = isConnectedBle;
        // A null argument is replaced with an empty DTO. Because the backing field starts null,
        // this assignment always counts as a change and triggers the layout hook.
        WallBoxCommandAuthorizationsDto = wallBoxCommandAuthorizationsDto ?? new SocketCommandAuthorizationsDto();
        EvseState = evseState;
    }

    /// <summary>
    /// Lays out the chips by the two management flags. Both true: Standard in column 0,
    /// SelfConsumption in 1 spanning 2, Schedule in 3. Neither: Standard spans 5 and the other
    /// chips get span 0. Exactly one: Standard spans columns 0-1 and the enabled chip takes columns
    /// 2-3. A hidden chip keeps its previous column value, since only its span is reset.
    /// </summary>
    partial void OnWallBoxCommandAuthorizationsDtoChanged(SocketCommandAuthorizationsDto value)
    {
        // With no eco commands, every column and span keeps its previous value; before any layout
        // those are all int defaults of 0.
        if (value?.EcoCommands is null)
        {
            return;
        }
        
        if (value.EcoCommands is
            {
                CanSelfConsumtpionBeManaged: true,
                CanScheduledChargingBeManaged: true,
            })
        {
            StandardCol = 0;
            StandardColSpan = 1;
            
            SelfConsumptionCol = 1;
            SelfConsumptionColSpan = 2;
            
            ScheduleCol = 3;
            ScheduleColSpan = 1;
        }
        else if (value.EcoCommands is
                 {
                     CanSelfConsumtpionBeManaged: false, 
                     CanScheduledChargingBeManaged: false,
                 })
        {
            StandardCol = 0;
            StandardColSpan = 5;

            SelfConsumptionColSpan = 0;
            
            ScheduleColSpan = 0;
        }
        else if (value.EcoCommands is 
                 {
                     CanSelfConsumtpionBeManaged: true,
                     CanScheduledChargingBeManaged: false,
                 })
        {
            StandardCol = 0;
            StandardColSpan = 2;

            SelfConsumptionCol = 2;
            SelfConsumptionColSpan = 2;
            
            ScheduleColSpan = 0;
        }
        else if (value.EcoCommands is
                 {
                     CanSelfConsumtpionBeManaged: false,
                     CanScheduledChargingBeManaged: true,
                 })
        {
            StandardCol = 0;
            StandardColSpan = 2;

            SelfConsumptionColSpan = 0;
            
            ScheduleCol = 2;
            ScheduleColSpan = 2;
        }
    }

    /// <summary>
    /// AllowConcurrentExecutions = false makes the generated command report it cannot execute while
    /// a previous run is still pending, so repeated taps do not overlap.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Standard()
    {
        try
        {
            // Nothing happens when there are no authorizations or standard is already selected. A
            // null EcoCommands does not block this command.
            if (WallBoxCommandAuthorizationsDto is null
                || (WallBoxCommandAuthorizationsDto.EcoCommands is not null
                    && WallBoxCommandAuthorizationsDto.EcoCommands.IsStandardSelected))
            {
                return;
            }
            
            // While charging, the user must confirm; choosing Cancel returns before SetBusy. The
            // finally block still calls SetNotBusy on that and every other exit.
            if (EvseState.IsCharging() &&
                !await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["NotPossibleChangeChargeTypeSameSession"],
                    Localizator.Instance["Yes"], Localizator.Instance["Cancel"]))
            {
                return;
            }

            _baseVm.SetBusy();

            await UpdateChargingModeSelectedAsync(UpdateEvseRechargeModalityDto.EvseRechargeModality.Standard);
        }
        catch (Exception e)
        {
            // Any failure from the update, including the exceptions thrown deliberately by
            // UpdateChargingModeSelectedAsync, is handed to the base view model here.
            await _baseVm.ManageExceptionAsync(e);
        }
        finally
        {
            _baseVm.SetNotBusy();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SelfConsumption()
    {
        try
        {
            string? toastMessage = null;
            
            if (WallBoxCommandAuthorizationsDto is null
                || (WallBoxCommandAuthorizationsDto.EcoCommands is not null
                    && WallBoxCommandAuthorizationsDto.EcoCommands.IsSelfConsumptionSelected))
            {
                return;
            }

            // Reachable by BLE but not online while charging: the change is refused with a
            // message, checked before the authorization flags.
            if (!DeviceAndWallboxAreOnline && IsConnectedBle && EvseState.IsCharging())
            {
                toastMessage = Localizator.Instance["SelfConsumptionCantBeSetDuringCharge"];
            }
            else if (!WallBoxCommandAuthorizationsDto.EcoCommands.SelfConsumption.CanActivate)
            {
                // Maps why self-consumption cannot be activated to a message. Two different
                // reasons share the generic not-possible text, and any unlisted reason falls back
                // to TryAgainLater.
                toastMessage = WallBoxCommandAuthorizationsDto.EcoCommands.SelfConsumption.CommandPreventingReason switch
                {
                    EcoCommandsInfoDto.EnumCommandPreventingReason.MissingFirmware
                        => Localizator.Instance["ChargerFirmwareNotSupportSelfConsumptionUpdateChargerFirmware"],
                    EcoCommandsInfoDto.EnumCommandPreventingReason.MissingSmartTariffCombination or EcoCommandsInfoDto.EnumCommandPreventingReason.CannotBeManaged
                        => Localizator.Instance["NotPossibleToActivateSelfConsumption"],
                    EcoCommandsInfoDto.EnumCommandPreventingReason.CommandUnsupported
                        => Localizator.Instance["NotPossibleToSwitchToSelfConsumptionMode"],
                    EcoCommandsInfoDto.EnumCommandPreventingReason.WallboxInImmutableState
                        => Localizator.Instance["SelfConsumptionCantBeSetDuringCharge"],
                    _ => Localizator.Instance["TryAgainLater"],
                };
            }

            // A message means the mode is not applied: the alert is shown and the command ends
            // without setting busy.
            if (toastMessage is not null)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                    toastMessage, Localizator.Instance["Ok"]);
                return;
            }
            
            _baseVm.SetBusy();

            await UpdateChargingModeSelectedAsync(UpdateEvseRechargeModalityDto.EvseRechargeModality.SelfConsumption);
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
        finally
        {
            _baseVm.SetNotBusy();
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Scheduled()
    {
        try
        {
            string? toastMessage = null;
            
            if (WallBoxCommandAuthorizationsDto is null
                || (WallBoxCommandAuthorizationsDto.EcoCommands is not null
                    && WallBoxCommandAuthorizationsDto.EcoCommands.IsScheduledSelected))
            {
                return;
            }
            
            // Activation flag and reason start from the scheduled charging entry and may be
            // overridden just below.
            var canActivate = WallBoxCommandAuthorizationsDto.EcoCommands.ScheduledCharging.CanActivate;
            var commandPreventingReason = WallBoxCommandAuthorizationsDto.EcoCommands.ScheduledCharging.CommandPreventingReason;
            
            // When scheduling is blocked only by the smart tariff combination, the smart tariff's
            // own flag and reason are used. Example: scheduled CanActivate false with
            // MissingSmartTariffCombination, and smart tariff false with WallBoxOffline, gives the
            // offline message. If smart tariff CanActivate is true, no message is set and the
            // change proceeds.
            if (WallBoxCommandAuthorizationsDto.EcoCommands.ScheduledCharging.CommandPreventingReason
                == EcoCommandsInfoDto.EnumCommandPreventingReason.MissingSmartTariffCombination)
            {
                commandPreventingReason = WallBoxCommandAuthorizationsDto.EcoCommands.SmartTariff.CommandPreventingReason;
                canActivate = WallBoxCommandAuthorizationsDto.EcoCommands.SmartTariff.CanActivate;
            }
            
            if (!DeviceAndWallboxAreOnline && IsConnectedBle && EvseState.IsCharging())
            {
                toastMessage = Localizator.Instance["NotPossibleToSwitchToScheduledCharging"];
            }
            else if (!canActivate)
            {
                // Same mapping idea as SelfConsumption but with scheduled messages;
                // MissingFirmware and the other unlisted reasons get TryAgainLater here.
                toastMessage = commandPreventingReason switch
                {
                    EcoCommandsInfoDto.EnumCommandPreventingReason.CommandUnsupported
                        => Localizator.Instance["NotPossibleToSwitchToScheduledCharging"],
                    EcoCommandsInfoDto.EnumCommandPreventingReason.WallboxInImmutableState
                        => Localizator.Instance["ScheduledChargingCantBeSetDuringCharge"],
                    EcoCommandsInfoDto.EnumCommandPreventingReason.WallBoxOffline
                        => Localizator.Instance["NotPossibleToActivateScheduledChargingWallboxOffline"],
                    _ => Localizator.Instance["TryAgainLater"],
                };
            }
            
            if (toastMessage is not null)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                    toastMessage, Localizator.Instance["Ok"]);
                return;
            }
            
            _baseVm.SetBusy();

            await UpdateChargingModeSelectedAsync(UpdateEvseRechargeModalityDto.EvseRechargeModality.ScheduledCharging);
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e);
        }
        finally
        {
            _baseVm.SetNotBusy();
        }
    }

    /// <summary>
    /// Chooses a transport in priority order. BLE is used only when the app is not offline;
    /// otherwise the network API when device and wallbox are online. Failing both, an inactive
    /// wallbox yields CannotSetEcoIfDeviceIsNotActive and an offline app yields NodeOffline. Any
    /// other combination throws InvalidOperationException, which the calling command passes to
    /// ManageExceptionAsync.
    /// </summary>
    private async Task UpdateChargingModeSelectedAsync(
        UpdateEvseRechargeModalityDto.EvseRechargeModality deviceRechargeModality)
    {
        ChargerToggleEcoModeState chargerToggleEcoModeState;
        if (IsConnectedBle && !_baseVm.IsOffline)
        {
            var chain = ToggleEcoFactory.GetChain(_networkService, _bleServiceWrapper, _logger);

            _logger.LogDebug("Current eco mode type: {@EcoModeType}", NetworkDto.NetworkAttributeDto.EcoModeType);

            // The chain receives network and wallbox combined in one DTO plus the requested
            // modality, and its returned state decides the outcome below.
            var wallbox = new NetworkWallboxDto(NetworkDto, WallboxDto);

            chargerToggleEcoModeState = await chain.HandleRequest(wallbox, deviceRechargeModality);
        }
        else if (DeviceAndWallboxAreOnline)
        {
            await _networkService.UpdateEvseRechargeModality(
                WallboxDto.SerialNumber, new UpdateEvseRechargeModalityDto(deviceRechargeModality, true), NetworkDto.Uid);

            // Success here only means the API call returned without throwing.
            chargerToggleEcoModeState = ChargerToggleEcoModeState.Success;
        }
        else if (!WallBoxIsActive)
        {
            chargerToggleEcoModeState = ChargerToggleEcoModeState.CannotSetEcoIfDeviceIsNotActive;
        }
        else if (_baseVm.IsOffline)
        {
            chargerToggleEcoModeState = ChargerToggleEcoModeState.NodeOffline;
        }
        else
        {
            throw new InvalidOperationException();
        }

        if (chargerToggleEcoModeState == ChargerToggleEcoModeState.Success)
        {
            // The refetch mode follows IsConnectedBle, not the path just used: BLE connected while
            // the app is offline but cloud-online takes the network path yet refetches in BLE
            // mode.
            var commandsCompatibilityCheckMode = IsConnectedBle
                ? ISocketApiResource.SocketCommandsCompatibilityCheckMode.BLE
                : ISocketApiResource.SocketCommandsCompatibilityCheckMode.RPC;

            var wallBoxDetail = await _socketService.GetSocketCommandAuthorizationsAsync(
                WallboxDto.SerialNumber,
                commandsCompatibilityCheckMode);

            // Assigning the fresh authorizations reruns the chip layout and updates the
            // Is...Selected flags the command guards read next time.
            WallBoxCommandAuthorizationsDto = wallBoxDetail;
            
            return;
        }

        // Two known refusal states become user alerts and end normally.
        switch (chargerToggleEcoModeState)
        {
            case ChargerToggleEcoModeState.CannotSetEcoIfDeviceIsNotActive:
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["CannotSetEcoIfDeviceIsNotActive"],
                    Localizator.Instance["Ok"]);
                break;
            case ChargerToggleEcoModeState.NodeOffline:
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["InternetRequired"],
                    Localizator.Instance["Ok"]);
                break;
            // Any other chain result is logged and turned into a generic exception, handled by the
            // calling command's catch block.
            default:
                _logger.LogDebug("Error updating charging mode resultCode: {@ResultCode}", chargerToggleEcoModeState);
                throw new Exception();
        }
    }
}
