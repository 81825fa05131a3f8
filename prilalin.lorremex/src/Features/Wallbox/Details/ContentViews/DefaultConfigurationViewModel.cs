/*
 * View model for the default wallbox configuration view: it computes which edit actions are
 * allowed and gates navigation to the configuration pages. The constructor stores the DTOs and
 * schedules SetEditPermission on the main thread. LoadConfigurationAsync runs a Bluetooth sync
 * chain once per instance, outside OCPP mode: it reads the EVSE state, then reads the firmware
 * versions and pushes any change through the wallbox service, then writes the timestamp unless
 * charging. Each page opener sets BlockOpenPage, checks CanPushPage where needed, pushes the page
 * and clears the flag in a finally block.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class DefaultConfigurationViewModel : BaseConfigurationViewModel<DefaultConfigurationViewModel>, IConfigurationViewModel
{
    /// <summary>
    /// Expected failure text for a timestamp write; WriteTimestampToWallbox does not log errors
    /// whose message contains it.
    /// </summary>
    private const string WriteTimestampErrorMessage = $"Requested operation is not allowed while charging";
    [ObservableProperty]
    private UserDto _user;

    [ObservableProperty]
    private bool _canConfigureMs;

    [ObservableProperty]
    private bool _canEditWiFi;

    [ObservableProperty]
    private bool _canEditOcpp;

    [ObservableProperty]
    private bool _canEditSuperAdmin;

    [ObservableProperty]
    private bool _canEditAdvancedConfiguration;

    [ObservableProperty]
    private bool _canEditAutoUpdate;

    [ObservableProperty]
    private bool _canDeleteWb;

    [ObservableProperty]
    bool _canEditSccLimit;

    [ObservableProperty]
    bool _canEditBlockWb;

    /// <summary>
    /// The first item is true only for NotCharging or Locked, and the second wraps the raw state.
    /// GetEvseStateAndUpdateLocal sets it; ReadFwAndUpdateOnTb and CanPushPage read it.
    /// </summary>
    [ObservableProperty]
    private (bool canWallboxBeUpdated, EvseStateDto EvseState) _evseState;

    [ObservableProperty]
    private bool _isWallboxSlave;

    [ObservableProperty]
    private bool _isMasterAndSlave;

    [ObservableProperty]
    private bool _isExternalMaster;

    [ObservableProperty]
    private bool _isSteadyPower;

    [ObservableProperty]
    private bool _canConfigureParameters;

    [ObservableProperty]
    private bool _isAdmin;

    [ObservableProperty]
    private BleConnectionInfoDto _bleConnectionInfoDto;
    /// <summary>
    /// Becomes true only after BleConnected returns without throwing, so a failed first read leaves
    /// it false and the next load retries the chain.
    /// </summary>
    private bool _firstUpdateFwAndTimestampDone;

    public DefaultConfigurationViewModel(IWallboxDto wallboxDto, NetworkDto networkDto, bool isAdmin, UserDto user, BleConnectionInfoDto bleConnectionInfoDto)
    {
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
        IsAdmin = isAdmin;
        User = user;
        BleConnectionInfoDto = bleConnectionInfoDto;
        // The task is discarded, so flags are computed from the constructor arguments right away;
        // failures are handled by SetEditPermission's own catch.
        _ = MainThread.InvokeOnMainThreadAsync(SetEditPermission);
    }

    public sealed override async Task LoadConfigurationAsync(bool? isCharging = null)
    {
        try
        {
            _baseVm.SetBusy();
            // Both null and false give false.
            IsCharging = isCharging is not null && isCharging == true;

            // In OCPP mode the Bluetooth chain is skipped entirely, and it also runs only while
            // connected and not yet done.
            if (!IsOcppMode && BleConnectionInfoDto.IsConnected && !_firstUpdateFwAndTimestampDone)
            {
                await BleConnected();
            }
        }
        catch (Exception e)
        {
            // The error is handled without an alert; the finally block still recomputes
            // permissions and clears the busy state.
            await _baseVm.ManageExceptionAsync(e, showAlert: false);
        }
        finally
        {
            // Runs after every load, so flags reflect any SetNotConnected call made during the
            // chain.
            await SetEditPermission();
            _baseVm.SetNotBusy();
        }
    }

    public async Task OnDeviceConnectionLostAsync()
    {
        // Recomputing here drops every flag that depends on BleConnectionInfoDto.IsConnected.
        await SetEditPermission();
    }

    private async Task BleConnected()
    {
        // The nesting enforces order: EvseState must be set before ReadFwAndUpdateOnTb checks
        // canWallboxBeUpdated, and the timestamp is written last.
        await GetEvseStateAndUpdateLocal(async () =>
        {
            await ReadFwAndUpdateOnTb(async () =>
            {
                if (!IsCharging)
                {
                    await WriteTimestampToWallbox();
                }
            });
        });
        _firstUpdateFwAndTimestampDone = true;
    }

    private async Task WriteTimestampToWallbox()
    {
        // The token cancels the write after the default timeout.
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        var result = await _bleServiceWrapper.WriteTimestampWithOffsetAsync(cts);

        // Only Error results are examined; an error containing the charging text, compared
        // case-insensitively, is ignored, and any other error is logged.
        if(result.State == ChargerServiceState.Error && !result.ErrorMessage.Contains(WriteTimestampErrorMessage, StringComparison.InvariantCultureIgnoreCase))
        {
            _logger.LogError("{@Exception}", new Exception(result.ErrorMessage));
        }
    }

    private async Task ReadFwAndUpdateOnTb(Func<Task> action)
    {
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        var result = await _bleServiceWrapper.ReadFwVersionAsync(cts);
        switch (result.State)
        {
            case ChargerServiceState.Ok:
            case ChargerServiceState.FwVersionRead:

                // Versions read over Bluetooth are compared with the stored ones before any
                // service update.
                string stmVersion = result.Result.WallboxAttribute.StmVersion, espVersion = result.Result.WallboxAttribute.ESP32;
                await SyncWallboxVersionOnTb(espVersion, stmVersion);

                // A wallbox in a state that can't be updated is marked not connected, which
                // disables Bluetooth-dependent edits once permissions are recomputed; the action
                // still runs afterwards.
                if (!EvseState.canWallboxBeUpdated)
                {
                    BleConnectionInfoDto.SetNotConnected();
                }

                // Exceptions from the action, such as the timestamp write, are swallowed, so they
                // don't abort the load or keep _firstUpdateFwAndTimestampDone false.
                try
                {
                    if(action is not null)
                    {
                        await action();
                    }
                }
                catch (Exception)
                {
                }
                break;
            // Any other state marks the connection lost and skips the action, so no timestamp is
            // written.
            default:
                BleConnectionInfoDto.SetNotConnected();
                break;
        }
    }

    private async Task GetEvseStateAndUpdateLocal(Func<Task> readEvseStateDoneAction)
    {
        using var cts = new CancellationTokenSource(BleServiceWrapperConsts.DefaultCancellationTokenTimeout);
        var result = await _bleServiceWrapper.GetEvseStateAsync(cts);

        switch (result.State)
        {
            case ChargerServiceState.EvseStateTaken:
                // A successful read stores the reported state, then the callback runs.
                EvseState = CanWallboxBeUpdated(result.Result.EvseState);
                if(readEvseStateDoneAction is not null)
                {
                    await readEvseStateDoneAction();
                }
                break;

            default:
                // A failed read stores Undefined, which gives canWallboxBeUpdated false; the
                // callback still runs.
                EvseState = CanWallboxBeUpdated(EVSEState.Undefined);
                if (readEvseStateDoneAction is not null)
                {
                    await readEvseStateDoneAction();
                }
                break;
        }
    }

    private static (bool canWallboxBeUpdated, EvseStateDto EvseState) CanWallboxBeUpdated(EVSEState evseState)
    {
        // For example, Locked gives (true, Locked) and Undefined gives (false, Undefined).
        return (evseState == EVSEState.NotCharging || evseState == EVSEState.Locked, new EvseStateDto(evseState));
    }

    /// <summary>
    /// Has three paths: over Bluetooth it reads a fresh EVSE state; without Bluetooth it checks RPC
    /// compatibility for the given commands; with neither, it refuses. Every refusal shows an alert
    /// before returning false.
    /// </summary>
    private async Task<bool> CanPushPage(params DeviceCommand[] commandsForRpc)
    {
        var canPushPage = true;
        if (BleConnectionInfoDto.IsConnected)
        {
            await GetEvseStateAndUpdateLocal(async() =>
            {
                // Item2 is the EvseStateDto from the tuple just refreshed by
                // GetEvseStateAndUpdateLocal.
                var isCharging = EvseState.Item2.EvseState.IsCharging();

                // The page may open only when the state allows updates and no charging is
                // reported; otherwise the result becomes false.
                if (EvseState.canWallboxBeUpdated && !isCharging)
                {
                    return;
                }

                canPushPage = false;

                if (isCharging)
                {
                    // Charging gets the disconnect-cable alert; any other blocking state gets the
                    // generic try-later alert.
                    await ShowDisconnectCableAlert();
                }
                else
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["TryAgainLater"], Localizator.Instance["Ok"]);
                }
            });
        }
        else if(commandsForRpc.SafeAny())
        {
            // Every command must be supported; All returns true for an empty result sequence.
            bool rpcCheck = (await _deviceCommandsCompatibilityService.CanExecuteRpcCommands(WallboxDto.SerialNumber, 0, commandsForRpc))
                .All(x => x);

            if (!rpcCheck)
            {
                canPushPage = false;
                await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["TryAgainLater"], Localizator.Instance["Ok"]);
            }
        }
        else
        {
            // Callers that pass no commands are always refused when Bluetooth is not connected.
            canPushPage = false;
            await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["TryAgainLater"], Localizator.Instance["Ok"]);
        }

        return canPushPage;
    }

    private async Task SyncWallboxVersionOnTb(string espVersion, string stmVersion)
    {
        // When both versions already match, nothing is sent to the service.
        if (espVersion == WallboxDto.WallboxAttribute.ESP32 && stmVersion == WallboxDto.WallboxAttribute.StmVersion)
        {
            return;
        }

        WallboxDto.WallboxAttribute.ESP32 = espVersion;
        WallboxDto.WallboxAttribute.StmVersion = stmVersion;
        // WallboxDto is updated in place before being sent, so the new versions appear locally
        // even if the call throws.
        await _wallboxService.UpdateWallboxAsync(WallboxDto);
    }

    private bool WiringConfigurationNeeded()
    {
        // A three-phase grid sends master/slave networks to the wiring page in
        // InnerOpenWallboxConfigAsync.
        return NetworkDto.NetworkAttributeDto.GridIsThreePhase;
    }

    [SuppressMessage("Design", "MA0040:Flow the cancellation token", Justification = "Edit permission")]
    protected sealed override async Task SetEditPermission()
    {
        try
        {
            // If any of these is null, every flag keeps its previous value, which starts as false.
            if(WallboxDto is not null && WallboxDto.WallboxFirmware is not null && NetworkDto is not null && NetworkDto.NetworkAttributeDto is not null)
            {
                IsMasterAndSlave = NetworkDto.NetworkAttributeDto.NetworkType is NetworkType.MASTER_AND_SLAVE;
                IsExternalMaster = NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.EXTERNAL_MASTER;
                // A wallbox counts as a slave only in master-and-slave or external-master
                // networks.
                IsWallboxSlave = (IsMasterAndSlave || IsExternalMaster) && WallboxDto.WallboxAttribute.OperationgMode == EVSEOperationgMode.SLAVE;
                IsSteadyPower = NetworkDto.NetworkAttributeDto.NetworkType is NetworkType.STEADY_POWER;
                SccLimitInWattMonophase = WallboxDto.WallboxAttribute.SCCLimit.ToMonophaseKWatt().ToString();
                SccLimitInWattThreephase = WallboxDto.WallboxAttribute.SCCLimit.ToThreephaseKWatt().ToString();

                // Editing needs Bluetooth, an online app and admin rights; four flags share this
                // value.
                var canEditWb = BleConnectionInfoDto.IsConnected && !_baseVm.IsOffline && IsAdmin;
                CanConfigureMs = CanEditWiFi = CanEditOcpp = CanEditSuperAdmin = canEditWb;
                var canUseRpc = WallboxDto.WallboxAttribute.Active && !_baseVm.IsOffline;

                // Unlike canEditWb, this one doesn't require being online.
                var canEditWbWhenOffline = BleConnectionInfoDto.IsConnected && IsAdmin;
                CanEditAdvancedConfiguration = canEditWbWhenOffline;

                var canDeleteAndAutoUpdate = !_baseVm.IsOffline && IsAdmin;
                CanDeleteWb = canDeleteAndAutoUpdate;
                CanEditAutoUpdate = canDeleteAndAutoUpdate;

                // Short-circuit: the RPC compatibility query runs only when Bluetooth admin access
                // is missing and RPC is usable, meaning the wallbox is active and the app online.
                CanEditSccLimit = canEditWbWhenOffline || (canUseRpc && await _deviceCommandsCompatibilityService.CanExecuteRpcCommand(WallboxDto.SerialNumber, DeviceCommand.SetNetworkConfiguration));
                CanEditBlockWb = canEditWbWhenOffline || (canUseRpc && (await _deviceCommandsCompatibilityService.CanExecuteRpcCommands(WallboxDto.SerialNumber, 0, DeviceCommand.OpenEvse, DeviceCommand.CloseEvse)).All(x => x));
                
                // For example, a steady-power network follows CanEditSccLimit, while an external
                // master also needs a three-phase EVSE on top of canEditWb.
                CanConfigureParameters =
                    (IsSteadyPower && CanEditSccLimit)
                    ||
                    (IsMasterAndSlave && canEditWb)
                    ||
                    (IsExternalMaster && canEditWb && WallboxDto.WallboxAttribute.EVSEIsThreePhase);
            }
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e, showAlert: false);
        }
    }

    protected sealed override async Task InnerOpenPowerManagementPageAsync()
    {
        try
        {
            // The flag stays set during the check and the push; the finally block clears it even
            // after an early return or an exception.
            BlockOpenPage = true;
            if (!await CanPushPage())
            {
                return;
            }
            await PushHelper.PushNetworkPowerManagerPage(_baseVm, PowerManagementDto.CreateFromWbAssociation(new NetworkWallboxDto(NetworkDto, WallboxDto)));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerSuperadminConfigurationPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            if (!await CanPushPage())
            {
                return;
            }
            await PushHelper.PushSuperadminConfigurationPage(_baseVm, ConfigurationPageDto.Create(WallboxDto, NetworkDto));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerConfigurationPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            if (!await CanPushPage())
            {
                return;
            }
            await PushHelper.PushAdvancedConfigurationPage(_baseVm, ConfigurationPageDto.Create(WallboxDto, NetworkDto));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerWallboxDetailsPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            await PushHelper.PushWallboxDetailsPage(_baseVm, WallboxConfigurationDetailsDto.Create(WallboxDto, IsAdmin));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerOpenBlockPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            // Without Bluetooth, the block page needs both CloseEvse and OpenEvse to be supported
            // over RPC.
            if (!await CanPushPage(DeviceCommand.CloseEvse, DeviceCommand.OpenEvse))
            {
                return;
            }
            await PushHelper.PushConfigurationPage(_baseVm, ConfigurationPageDto.Create(WallboxDto, NetworkDto));
        }
        catch (Exception e)
        {
            // This opener handles its own exceptions; the other openers let them propagate after
            // clearing BlockOpenPage.
            await _baseVm.ManageExceptionAsync(e, showAlert: false);
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerOpenWallboxConfigAsync()
    {
        try
        {
            BlockOpenPage = true;
            // Routing depends on the network type; any other type opens nothing.
            if (IsSteadyPower)
            {
                if (!await CanPushPage(DeviceCommand.SetNetworkConfiguration))
                {
                    return;
                }
                await PushHelper.PushInstallationPage(_baseVm, InstallationPageDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
            }
            else if(IsMasterAndSlave || IsExternalMaster)
            {
                // A three-phase grid needs the wiring page, which requires internet access.
                if (WiringConfigurationNeeded())
                {
                    if (_baseVm.IsOffline)
                    {
                        await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                        return;
                    }
                    await PushHelper.PushMasterSlaveWiring(_baseVm, MasterSlaveWiringDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
                }
                else if(WallboxDto.WallboxAttribute.OperationgMode != EVSEOperationgMode.SLAVE)
                {
                    // A non-slave wallbox on a single-phase grid has nothing to edit here.
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["NoEditableConfigurations"], Localizator.Instance["Ok"]);
                }
                else
                {
                    if (_baseVm.IsOffline)
                    {
                        await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                        return;
                    }
                    var net = new NetworkWallboxDto(NetworkDto, WallboxDto);
                    // A slave on a single-phase grid skips wiring and goes straight to the page
                    // after it.
                    await PushHelper.PushNextPageAfterWiring(_baseVm, net);
                }

            }
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task OpenWifiPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            if (!await CanPushPage())
            {
                return;
            }
            await PushHelper.PushWifiPage(_baseVm, WifiPageDto.Edit(new NetworkWallboxDto(NetworkDto.CreateDeepCopy(), WallboxDto.CreateDeepCopy())));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected sealed override async Task InnerOpenOcppConfigPage()
    {
        // OCPP mode skips CanPushPage and loads the existing CPO assignment for editing; otherwise
        // the gate runs and a new configuration is created with the stored firmware versions.
        // BlockOpenPage is not touched here.
        if(IsOcppMode)
        {
            var cposEdit = await _cpoService.GetCpos(DeviceProfileHelper.GetNameBySerialNumber(WallboxDto.SerialNumber));
            var evseCpo = await _evseService.GetEvseCpo(WallboxDto.SerialNumber);

            await PushHelper.PushConfigurationOcppPage(_baseVm, ConfigurationOcppDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto), cposEdit, evseCpo));
        }
        else
        {
            if (!await CanPushPage())
            {
                return;
            }
            var cpos = await _cpoService.GetCpos(DeviceProfileHelper.GetNameBySerialNumber(WallboxDto.SerialNumber));
            await PushHelper.PushConfigurationOcppPage(_baseVm, ConfigurationOcppDto.Create(new NetworkWallboxDto(NetworkDto, WallboxDto), cpos, WallboxDto.WallboxAttribute.ESP32, WallboxDto.WallboxAttribute.StmVersion));
        }
    }

    protected sealed override async Task InnerPushAutoUpdatePageAsync()
    {
        // This page opens without CanPushPage or BlockOpenPage.
        await PushHelper.PushAutoUpdatePage(_baseVm, AutoupdatePageDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
    }

    protected sealed override async Task InnerDeleteWallboxAsync()
    {
        // Non-admins return silently, with no alert.
        if(!IsAdmin)
        {
            return;
        }

        try
        {
            // Declining returns before SetBusy, but the finally block still calls SetNotBusy.
            if(!await BaseViewModel.DisplayAlert(Localizator.Instance["DeleteWallboxNetworkConfirmationTitle"], Localizator.Instance["DeleteWallboxNetworkConfirmationMessage"], Localizator.Instance["Yes"], Localizator.Instance["No"]))
            {
                return;
            }

            _baseVm.SetBusy();
            await _networkService.RemoveWallboxFromNetworkAsync(WallboxDto.SerialNumber, NetworkDto.Uid);
            // Navigation happens only after a successful removal; on an exception the page stays
            // open.
            await _baseVm.PopToRoot();
        }
        catch (Exception e)
        {
            await _baseVm.ManageExceptionAsync(e, showAlert: false);
        }
        finally
        {
            _baseVm.SetNotBusy();
        }
    }
}
