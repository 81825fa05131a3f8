/*
 * Lets the user change a wallbox's three-phase auto-switch setting. OnNavigatedTo copies the
 * wallbox and network DTOs from the navigation parameter and seeds the toggle, so it must run
 * before Save, which dereferences them. Save returns straight back when the value is unchanged;
 * otherwise, after the user confirms, it writes the new value into the wallbox DTO and pushes a
 * success page carrying the command for this device parameter.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class SwitchMonoPhaseThreePhaseViewModel : BaseViewModel
{
    /// <summary>
    /// Bound toggle state, written back to the wallbox DTO only in Save.
    /// </summary>
    [ObservableProperty] private bool _threePhaseAutoSwitchEnabled;

    private IWallboxDto _wbDto;
    private NetworkDto _netDto;

    public SwitchMonoPhaseThreePhaseViewModel(ISendMessages sender, IConnectionService connectionService)
        : base(sender, connectionService, null)
    {
    }

    public override Task OnNavigatedTo(object parameters)
    {
        // A parameter of another type makes this cast throw.
        var extraParam = (SwitchMonoPhaseThreePhaseDto)parameters;
        _wbDto = extraParam.WallboxDto;
        _netDto = extraParam.NetworkDto;
        ThreePhaseAutoSwitchEnabled = _wbDto.WallboxAttribute.ThreePhaseAutoSwitchOn;

        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand]
    private async Task Save()
    {
        try
        {
            // An unchanged value needs no confirmation or device command.
            if (_wbDto.WallboxAttribute.ThreePhaseAutoSwitchOn == ThreePhaseAutoSwitchEnabled)
            {
                await NavigateBack();
                return;
            }

            // Declining returns without setting busy; the finally block still calls SetNotBusy.
            if (!await DisplayAlert(Localizator.Instance["Warning"],
                    Localizator.Instance["YouMustBeConnectedToWbToUpdatePm"], Localizator.Instance["Ok"],
                    Localizator.Instance["No"]))
            {
                return;
            }

            SetBusy();
            _wbDto.WallboxAttribute.ThreePhaseAutoSwitchOn = ThreePhaseAutoSwitchEnabled;
            // The offline and online cases build the success page through different factories with
            // the same data.
            if (IsOffline)
            {
                await PushHelper.PushSuccessPage(this, SuccessPageDto.CreateForOfflineMode(_wbDto, _netDto, SuccessPageCommandToExecute.Create(DeviceParameter.ThreePhaseAutoSwitchOn)));
                return;
            }

            await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(_wbDto, _netDto, SuccessPageCommandToExecute.Create(DeviceParameter.ThreePhaseAutoSwitchOn)));
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
        finally
        {
            // Runs on every exit path, including the early returns above.
            SetNotBusy();
        }
    }
}
