/*
 * Shows one network's details and opens its edit page. Navigation hands in a
 * NetworkDetailsPageDto, and PrepareNetwork copies its network, attributes, country and time zone
 * names, admin flag and wallbox list into bindable state. The edit command builds its request from
 * that state, so a navigation must have filled it first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class NetworkDetailsPageViewModel(ISendMessages sender, IConnectionService connectionService, ICountriesService countriesService)
    : BaseViewModel(sender, connectionService, null)
{
    private readonly ICountriesService _countriesService = countriesService;

    [ObservableProperty] private NetworkDto _networkDto;
    [ObservableProperty] private NetworkAttributeDto _networkAttributes;
    [ObservableProperty] private string _selectedCountry;
    [ObservableProperty] private string _selectedTimeZone;
    [ObservableProperty] private bool _isAdmin;

    /// <summary>
    /// Set only by PrepareNetwork; the edit request receives it as a list.
    /// </summary>
    private IList<IWallboxDto> AllWallboxes;

    /// <summary>
    /// With concurrent runs off, the generated command stays unavailable while a push is under way,
    /// so repeated taps open one edit page.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task EditNetworkAnagraphy()
    {
        await InnerEditNetworkAnagraphyCommand();
    }

    private async Task InnerEditNetworkAnagraphyCommand()
    {
        try
        {
            // Throwing here sends the offline case through ManageExceptionAsync like any other
            // error.
            if (ConnectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            await PushHelper.PushNetworkCreate(this, NetworkCreateDto.CreateForEdit(NetworkDto.CreateDeepCopy(), AllWallboxes.ToList()));
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e, true, true);
        }
    }

    public override async Task OnNavigatedTo(object attributes)
    {

        // A direct cast, so any other argument type throws instead of leaving the page empty.
        NetworkDetailsPageDto dto = (NetworkDetailsPageDto)attributes;
        await PrepareNetwork(dto);

    }

    /// <summary>
    /// The edit page pops the saved network with its country and time zone names.
    /// </summary>
    public override async Task OnNavigatedBack(object parameters)
    {
        if (parameters is NetworkDetailsPageDto dto)
        {
            // The returned dto's admin flag is replaced with the one already held, keeping the
            // admin state from the first navigation.
            dto.IsAdmin = IsAdmin;
            await PrepareNetwork(dto);
        }
    }

    private async Task PrepareNetwork(NetworkDetailsPageDto data)
    {
        NetworkDto = data.Network;
        NetworkAttributes = data.Network.NetworkAttributeDto;
        SelectedCountry = data.SelectedCountry;
        SelectedTimeZone = data.SelectedTimeZone;
        IsAdmin = data.IsAdmin;
        AllWallboxes = data.AllWallboxes;
    }
}
