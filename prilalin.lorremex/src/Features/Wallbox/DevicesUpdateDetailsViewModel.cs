/*
 * Popup view model that takes a DevicesUpdatesDto as its navigation parameter, exposes it for
 * binding, and closes through a dismiss command.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.Wallbox;

public partial class DevicesUpdateDetailsViewModel : BasePopupViewModel
{
    public DevicesUpdateDetailsViewModel() : base(null)
    {
    }

    [ObservableProperty] private DevicesUpdatesDto _devicesUpdatesDto;

    /// <summary>
    /// Repeated taps cannot start a second navigation back while one runs.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Dismiss()
    {
        await NavigateBack();
    }

    public override Task OnNavigatedTo(object parameters)
    {
        // A parameter of any other type throws here; null passes and leaves the property null.
        DevicesUpdatesDto = (DevicesUpdatesDto)parameters;

        return base.OnNavigatedTo(parameters);
    }
}
