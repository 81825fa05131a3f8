/*
 * Shows a popup that lists battery percentages from 5% to 100% in steps of 5. On save, the popup
 * closes and returns the item bound to SelectedPercentage; on cancel, it closes with no result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class BatteryPercentagePopupViewModel : BasePopupViewModel
{
    [ObservableProperty]
    private List<BatteryPercentageDto>? _percentages;

    [ObservableProperty]
    private LinearItemsLayout? _layout;

    [ObservableProperty]
    private BatteryPercentageDto? _selectedPercentage;

    public BatteryPercentagePopupViewModel() : base(null)
    {
    }

    /// <summary>
    /// Because concurrent executions are not allowed, the command stays disabled while a close is
    /// still running, so a repeated tap does not close the popup twice.
    /// </summary>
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

    public override Task OnNavigatedTo(object parameters)
    {
        var items = new List<BatteryPercentageDto>();
        // Produces 20 entries; for example, i = 35 gives PercentageInt 35 and the text "35%".
        for(var i = 5; i <= 100; i+=5)
        {
            items.Add(new BatteryPercentageDto { PercentageInt = i, PercentageString = i.ToString() + "%" }); ;
        }

        Percentages = items;

        return base.OnNavigatedTo(Percentages); ;
    }


    private async Task InnerCancelAsync()
    {
        await Popup.CloseAsync();
    }

    private async Task InnerSaveAsync()
    {
        // The result is null if the user picked nothing before saving.
        await Popup.CloseAsync(SelectedPercentage);
    }
}
