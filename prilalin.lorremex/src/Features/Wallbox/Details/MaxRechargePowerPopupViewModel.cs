/*
 * Popup view model that offers maximum recharge power values for a wallbox and returns the one
 * chosen. OnNavigatedTo reads whether the wallbox is three-phase, fills Power with values in 0.2
 * steps and hands that list, not the wallbox, to the base class. Save closes the popup with
 * SelectedPower, and Cancel closes it with null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class MaxRechargePowerPopupViewModel : BasePopupViewModel
{

    #region Properties

    [ObservableProperty]
    private List<MaxRechargePowerDto> _power = null!;

    [ObservableProperty]
    private List<string> _powerString = null!;

    [ObservableProperty]
    private MaxRechargePowerDto _selectedPower = null!;

    #endregion

    #region Bindable commands

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Cancel()
    {
        await InnerCancelAsync();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save()
    {
        await InnerSaveAsync();
    }

    #endregion

    #region Constructor and OnNavigatedAsync

    public MaxRechargePowerPopupViewModel() : base(null)
    {
    }

    public override Task OnNavigatedTo(object parameters)
    {
        var wallbox = (IWallboxDto)parameters;
        DefineMaxRechargeRanges(wallbox.WallboxAttribute.EVSEIsThreePhase);
        return base.OnNavigatedTo(Power);
    }

    #endregion

    #region Helper methods

    private void DefineMaxRechargeRanges(bool wbIsThreephase)
    {
        var result = new List<MaxRechargePowerDto>();

        if (!wbIsThreephase) //mono 
        {
            // For single phase the loop yields 1.5, 1.7 … 7.3, because the next step, 7.5, exceeds
            // 7.4. The 0.2 step never lands on 7.4, so 7.4 is appended after the loop, giving 31
            // entries.
            for (double power = 1.5; power <= 7.4; power += 0.2)
            {
                result.Add(new MaxRechargePowerDto() { MaxPowerInt = power, MaxPowerString = power.ToString("F1") });
            }
            result.Add(new MaxRechargePowerDto() { MaxPowerInt = 7.4, MaxPowerString = 7.4.ToString("F1") });
        }
        else //tri 
        {
            // For three phase the loop yields 4.5, 4.7 … 21.9, and 22 is appended after the loop,
            // giving 89 entries. The F1 format hides the small drift that comes from adding 0.2 to
            // a double again and again.
            for (double power = 4.5; power <= 22; power += 0.2)
            {
                result.Add(new MaxRechargePowerDto() { MaxPowerInt = power, MaxPowerString = power.ToString("F1") });
            }
            result.Add(new MaxRechargePowerDto() { MaxPowerInt = 22, MaxPowerString = 22.ToString("F1") });
        }
        Power = result;
    }
    #endregion

    #region Save and Cancel

    private async Task InnerCancelAsync()
    {
        await Popup.CloseAsync(null);
    }

    private async Task InnerSaveAsync()
    {
        await Popup.CloseAsync(SelectedPower);
    }
    #endregion
}
