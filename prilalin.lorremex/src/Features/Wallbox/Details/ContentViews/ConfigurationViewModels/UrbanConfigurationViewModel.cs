/*
 * Backs a wallbox configuration screen: it holds observable permission and mode flags, reloads the
 * wallbox record, and opens the configuration pages. The constructor stores the DTOs and schedules
 * SetEditPermission on the main thread. LoadConfigurationAsync refreshes WallboxDto and
 * IsCharging, then always recomputes the flags in its finally block, so they follow the latest
 * data even after a failed fetch. Each page-opening method holds BlockOpenPage true while it works
 * and clears it in finally. Most of them first call CanPushPage, which refuses navigation while
 * charging.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;

#nullable enable

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels;

public partial class UrbanConfigurationViewModel : BaseConfigurationViewModel<UrbanConfigurationViewModel>, IConfigurationViewModel
{
    [ObservableProperty] private UserDto user;

    /// <summary>
    /// SetEditPermission recomputes all of these flags from the network type, the admin flag, the
    /// offline state and the wallbox's Active attribute, so any value set elsewhere is overwritten
    /// on the next load.
    /// </summary>
    [ObservableProperty] private bool canConfigureMs;
    [ObservableProperty] private bool canEditWiFi;
    [ObservableProperty] private bool canEditOcpp;
    [ObservableProperty] private bool canEditSuperAdmin;
    [ObservableProperty]
    private bool canEditAdvancedConfiguration;
    [ObservableProperty] private bool canEditAutoUpdate;
    [ObservableProperty] private bool canDeleteWb;
    [ObservableProperty] private bool canEditSccLimit;
    [ObservableProperty] private bool canEditBlockWb;
    [ObservableProperty] private bool isWallboxSlave;
    [ObservableProperty] private bool isMasterAndSlave;
    [ObservableProperty] private bool isExternalMaster;
    [ObservableProperty] private bool isSteadyPower;
    [ObservableProperty] private bool canConfigureParameters;
    [ObservableProperty] private bool isAdmin;
    [ObservableProperty] private BleConnectionInfoDto bleConnectionInfoDto;

    public UrbanConfigurationViewModel(IWallboxDto wallboxDto, NetworkDto networkDto, bool isAdmin, UserDto user, BleConnectionInfoDto bleConnectionInfoDto)
    {
        WallboxDto = wallboxDto;
        NetworkDto = networkDto;
        IsAdmin = isAdmin;
        User = user;
        BleConnectionInfoDto = bleConnectionInfoDto;
        // A constructor cannot await, so the flags may be filled in after construction returns;
        // SetEditPermission catches and reports its own exceptions.
        MainThread.InvokeOnMainThreadAsync(SetEditPermission);
    }

    public override async Task LoadConfigurationAsync(bool? isCharging = null)
    {
        try
        {
            _baseVm.SetBusy();
            // A null argument means the charging state must come from a fresh fetch; a supplied
            // value is used directly and no fetch happens.
            if (isCharging == null)
            {
                var dto = await _evseService.GetEvseBySerialNumberAsync(WallboxDto.SerialNumber, true);
                if (dto != null)
                {
                    WallboxDto = dto;
                }
                // A null result leaves IsCharging false. WallboxDto then keeps its previous
                // value.
                IsCharging = dto != null && EvseStateExtensions.IsCharging(WallboxDto.WallboxAttribute.LastStatus);
            }
            else
            {
                IsCharging = isCharging != null && isCharging.Value;
            }
        }
        catch (Exception ex)
        {
            // After the exception is reported, the finally block still recomputes permissions and
            // clears the busy state.
            await _baseVm.ManageExceptionAsync(ex, true, true);
        }
        finally
        {
            // Permissions are recomputed before SetNotBusy, so the screen leaves the busy state
            // with flags that match the loaded data.
            await SetEditPermission();
            _baseVm.SetNotBusy();
        }
    }

    /// <summary>
    /// Returns true only when not charging; when charging it first awaits the disconnect-cable
    /// alert and then returns false.
    /// </summary>
    private async Task<bool> CanPushPage(params DeviceCommand[] commandsForRpc)
    {
        if (IsCharging)
        {
            await ShowDisconnectCableAlert();
        }
        return !IsCharging;
    }

    private bool WiringConfigurationNeeded()
    {
        // Wiring setup is required only for a three-phase grid; single-phase networks skip the
        // wiring page in InnerOpenWallboxConfigAsync.
        return NetworkDto.NetworkAttributeDto.GridIsThreePhase;
    }

    protected override async Task SetEditPermission()
    {
        try
        {
            // If any of these objects is missing, every flag keeps its previous value, which is
            // false for a fresh instance.
            if (WallboxDto != null && NetworkDto != null && NetworkDto.NetworkAttributeDto != null)
            {
                IsMasterAndSlave = NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.MASTER_SLAVE;
                IsExternalMaster = NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.BY_CPO;
                // A wallbox counts as a slave only inside a MASTER_SLAVE or BY_CPO network and
                // only when its operating mode is SLAVE_OCPP.
                IsWallboxSlave = (IsMasterAndSlave || IsExternalMaster) && WallboxDto.WallboxAttribute.OperationgMode == EVSEOperationgMode.SLAVE_OCPP;
                IsSteadyPower = NetworkDto.NetworkAttributeDto.NetworkType == NetworkType.POWER_SHARING;
                // Watts become kilowatts rounded to one decimal; 7400 gives "7.4", and 7450 gives
                // "7.4" because Math.Round rounds to even by default. ToString uses the current
                // culture, so the separator may be a comma.
                SccLimitInWattMonophase = SccLimitInWattThreephase = Math.Round(WallboxDto.WallboxAttribute.LocalMasterStaticAvailablePower / 1000m, 1).ToString();
                // These actions need only an online admin; the next line also requires an active
                // wallbox.
                CanDeleteWb = CanEditWiFi = CanEditAutoUpdate = !_baseVm.IsOffline && IsAdmin;
                CanEditSccLimit = CanConfigureMs = CanEditOcpp = CanEditBlockWb = WallboxDto.WallboxAttribute.Active && !_baseVm.IsOffline && IsAdmin;
                CanEditSuperAdmin = CanEditAdvancedConfiguration = false;

                // With CanEditSccLimit true, parameters are configurable for POWER_SHARING or
                // MASTER_SLAVE networks; for BY_CPO the EVSE must also be three-phase, so a
                // single-phase BY_CPO wallbox stays false.
                var enabled = IsSteadyPower && CanEditSccLimit;
                if (!enabled)
                {
                    enabled = IsMasterAndSlave && CanEditSccLimit;
                }

                if (!enabled)
                {
                    enabled = IsExternalMaster && CanEditSccLimit && WallboxDto.WallboxAttribute.EVSEIsThreePhase;
                }
                CanConfigureParameters = enabled;
            }
        }
        catch (Exception ex)
        {
            await _baseVm.ManageExceptionAsync(ex, true, true);
        }
    }

    protected override async Task InnerOpenPowerManagementPageAsync()
    {
        try
        {
            // Raised before the charging check so it also covers the alert; finally clears it even
            // on the early return.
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

    protected override async Task InnerSuperadminConfigurationPageAsync()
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

    protected override async Task InnerConfigurationPageAsync()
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

    protected override async Task InnerWallboxDetailsPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            // This page opens even while charging, because it does not call CanPushPage.
            await PushHelper.PushWallboxDetailsPage(_baseVm, WallboxConfigurationDetailsDto.Create(WallboxDto, IsAdmin));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected override async Task InnerOpenBlockPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            if (!await CanPushPage(DeviceCommand.SetLpMode, DeviceCommand.SetPwmMode))
            {
                return;
            }

            await PushHelper.PushConfigurationPage(_baseVm, ConfigurationPageDto.Create(WallboxDto, NetworkDto));
        }
        catch (Exception ex)
        {
            await _baseVm.ManageExceptionAsync(ex, true, true);
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected override async Task InnerOpenWallboxConfigAsync()
    {
        try
        {
            BlockOpenPage = true;
            // Power-sharing networks go to the installation page after the charging check. Other
            // network types skip that check and only continue for MASTER_SLAVE or BY_CPO networks.
            if (IsSteadyPower)
            {
                if (!await CanPushPage(DeviceCommand.SetLpMode))
                {
                    return;
                }

                await PushHelper.PushInstallationPage(_baseVm, InstallationPageDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
            }
            else
            {
                if (!IsMasterAndSlave && !IsExternalMaster)
                {
                    return;
                }
                // Three-phase grids take the wiring page and then stop; it needs the device to be
                // online.
                if (WiringConfigurationNeeded())
                {
                    if (_baseVm.IsOffline)
                    {
                        await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                    }
                    else
                    {
                        await PushHelper.PushMasterSlaveWiring(_baseVm, MasterSlaveWiringDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
                    }

                    // Returning here keeps the wiring case from reaching the operating-mode check
                    // below.
                    return;
                }
                // Outside wiring, only a SLAVE_OCPP wallbox has editable settings; any other mode
                // just shows an alert.
                if (WallboxDto.WallboxAttribute.OperationgMode != EVSEOperationgMode.SLAVE_OCPP)
                {
                    await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["NoEditableConfigurations"], Localizator.Instance["Ok"]);
                }
                else
                {
                    if (_baseVm.IsOffline)
                    {
                        await BaseViewModel.DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["InternetRequired"], Localizator.Instance["Ok"]);
                    }
                    else
                    {
                        NetworkWallboxDto networkWallbox = new NetworkWallboxDto(NetworkDto, WallboxDto);
                        await PushHelper.PushNextPageAfterWiring(_baseVm, networkWallbox);
                    }
                }
            }
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected override async Task OpenWifiPageAsync()
    {
        try
        {
            BlockOpenPage = true;
            if (!await CanPushPage())
            {
                return;
            }

            // Only this page receives CreateDeepCopy results instead of the DTO instances held by
            // this view model.
            await PushHelper.PushChooseInternetConnectionPage(_baseVm, ChooseInternetConnectionPageDto.Edit(new NetworkWallboxDto(NetworkDto.CreateDeepCopy(), WallboxDto.CreateDeepCopy())));
        }
        finally
        {
            BlockOpenPage = false;
        }
    }

    protected override async Task InnerOpenOcppConfigPage()
    {
        // In OCPP mode the edit page opens with the CPO list and the wallbox's current CPO,
        // without the charging check.
        if (IsOcppMode)
        {
            List<CpoDto> cpoDtos = await _cpoService.GetCpos(DeviceProfileHelper.GetNameBySerialNumber(WallboxDto.SerialNumber));
            CpoDto currentCpo = await _evseService.GetEvseCpo(WallboxDto.SerialNumber);
            await PushHelper.PushConfigurationOcppPage(_baseVm, ConfigurationOcppDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto), cpoDtos, currentCpo));
            return;
        }

        // Outside OCPP mode the page opens in create mode, only when not charging, and receives
        // the ESP32 and STM versions instead of a current CPO.
        if (!await CanPushPage())
        {
            return;
        }

        List<CpoDto> cpoDtos2 = await _cpoService.GetCpos(DeviceProfileHelper.GetNameBySerialNumber(WallboxDto.SerialNumber));
        await PushHelper.PushConfigurationOcppPage(_baseVm, ConfigurationOcppDto.Create(new NetworkWallboxDto(NetworkDto, WallboxDto), cpoDtos2, WallboxDto.WallboxAttribute.ESP32, WallboxDto.WallboxAttribute.StmVersion));
    }

    protected override async Task InnerPushAutoUpdatePageAsync()
    {
        // Sets no BlockOpenPage and does no charging check, unlike most other pages.
        await PushHelper.PushAutoUpdatePage(_baseVm, AutoupdatePageDto.Edit(new NetworkWallboxDto(NetworkDto, WallboxDto)));
    }

    protected override async Task InnerDeleteWallboxAsync()
    {
        // Non-admins return silently, without a confirmation dialog or any alert.
        if (!IsAdmin)
        {
            return;
        }
        try
        {
            if (!await BaseViewModel.DisplayAlert(Localizator.Instance["DeleteWallboxNetworkConfirmationTitle"], Localizator.Instance["DeleteWallboxNetworkConfirmationMessage"], Localizator.Instance["Yes"], Localizator.Instance["No"]))
            {
                return;
            }
            // Busy is set only after the user confirms, so the dialog is never shown behind the
            // busy state.
            _baseVm.SetBusy();
            await _networkService.RemoveWallboxFromNetworkAsync(WallboxDto.SerialNumber, NetworkDto.Uid);
            // This runs only if removal succeeded; on failure the exception is reported,
            // navigation does not happen, and finally clears the busy state.
            await _baseVm.PopToRoot();
        }
        catch (Exception ex)
        {
            await _baseVm.ManageExceptionAsync(ex, true, true);
        }
        finally
        {
            _baseVm.SetNotBusy();
        }
    }
}
