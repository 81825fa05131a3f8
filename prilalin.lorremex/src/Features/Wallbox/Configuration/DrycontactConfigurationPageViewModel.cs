/*
 * Lets the user turn the wallbox's dry-contact external management on or off, choose between
 * recharge interruption and power reduction, and pass the change on to a success page.
 * OnNavigatedTo deep-copies the incoming wallbox data and sets the toggle and radio flags from its
 * current mode. The two enable commands keep both flags and the selected mode in step. Save maps a
 * disabled toggle to Off, goes back if nothing changed, and otherwise writes the mode onto the
 * copy and pushes a success page carrying a dry-contact-type command.
 */
namespace prilalin.lorremex.Features.Wallbox.Configuration;

using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;


public partial class DrycontactConfigurationPageViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the deep copy made in OnNavigatedTo, so Save's write changes the copy and not the
    /// caller's object. It is null before navigation.
    /// </summary>
    private IWallboxDto _wallboxDto;
    private NetworkDto _networkDto;

    [ObservableProperty] private bool _settingIsEditable;
    [ObservableProperty] private bool _isExternalManagementEnabled;
    [ObservableProperty] private bool _isRechargeInterruptionSelected;
    [ObservableProperty] private bool _isPowerReductionSelected;
    [ObservableProperty] private DryContactModes _dryContactModeSelected;

    public DrycontactConfigurationPageViewModel(
        ISendMessages sender,
        IConnectionService connectionService)
        : base(sender, connectionService)
    {
    }

    [RelayCommand]
    private async Task Save()
    {
        try
        {
            // A disabled toggle overrides any earlier radio choice, so a PowerReduction selection
            // is saved as Off.
            if (!IsExternalManagementEnabled)
            {
                DryContactModeSelected = DryContactModes.Off;
            }

            // If the stored mode is PowerReduction and PowerReduction is still selected, the page
            // just navigates back without sending a command.
            if (_wallboxDto.WallboxAttribute.DryContact == DryContactModeSelected)
            {
                await NavigateBack();
                return;
            }

            _wallboxDto.WallboxAttribute.DryContact = DryContactModeSelected;

            // This comes after the early return, yet the finally block still calls SetNotBusy on
            // that path.
            SetBusy();
            // The offline and online paths differ only in which SuccessPageDto factory builds the
            // page data.
            if (IsOffline)
            {
                await PushHelper.PushSuccessPage(this, SuccessPageDto.CreateForOfflineMode(
                    _wallboxDto,
                    _networkDto,
                    SuccessPageCommandToExecute.Create(DeviceParameter.DryContactType)));
                return;
            }

            await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(
                _wallboxDto,
                _networkDto,
                SuccessPageCommandToExecute.Create(DeviceParameter.DryContactType)));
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
    private async Task EnableRechargeInterruption()
    {
        // The two flags stay mutually exclusive and mirror DryContactModeSelected.
        IsRechargeInterruptionSelected = true;
        IsPowerReductionSelected = false;
        DryContactModeSelected = DryContactModes.RechargeInterruption;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task EnablePowerReduction()
    {
        IsRechargeInterruptionSelected = false;
        IsPowerReductionSelected = true;
        DryContactModeSelected = DryContactModes.PowerReduction;
    }

    public override async Task OnNavigatedTo(object data)
    {
        // This cast sits outside the try, so non-ConfigurationPageDto data throws before
        // ManageExceptionAsync can see it.
        var dataDto = (ConfigurationPageDto)data;
        try
        {
            SetBusy();
            _wallboxDto = dataDto.WallboxDto.CreateDeepCopy();
            _networkDto = dataDto.NetworkDto;
            
            await SetInitialValues();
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

    private async Task SetInitialValues()
    {
        // Any mode other than Off counts as enabled.
        IsExternalManagementEnabled = _wallboxDto.WallboxAttribute.DryContact != DryContactModes.Off;

        if (!IsExternalManagementEnabled)
        {
            IsRechargeInterruptionSelected = false;
            IsPowerReductionSelected = false;
            return;
        }

        if (_wallboxDto.WallboxAttribute.DryContact == DryContactModes.RechargeInterruption)
        {
            await EnableRechargeInterruption();
            return;
        }

        // Any enabled mode other than RechargeInterruption is shown as power reduction.
        await EnablePowerReduction();
    }
}
