/*
 * Lets the user pick a Modbus slave address for a wallbox in a network wizard, either while
 * pairing a new wallbox or while editing an existing one. On arrival it reads the wizard
 * parameters, gets the free slave ids from the network service, adds the wallbox's current id if
 * it has one, and preselects an entry. The Next command checks the choice, writes it into the
 * wallbox attributes and pushes the next page. Pairing leads to an internet-connection page or a
 * Wi-Fi page, depending on the wallbox type, while editing leads to a success page. IsPairing
 * decides the preselection, which checks apply and which page comes next.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Network.Wizard;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class MasterSlaveParametersViewModel : BaseViewModel
{
    private readonly INetworkService _networkService;

    [ObservableProperty]
    private bool _isPairing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WallboxPhaseLabel))]
    private NetworkWallboxDto _networkWallbox;

    [ObservableProperty]
    private List<ModbusDto> _availableModbusAddresses;

    [ObservableProperty]
    private ModbusDto _currentModbusAddress;

    /// <summary>
    /// Callback raised by the OpenPicker command; while it is null, the command does nothing.
    /// </summary>
    public Action OnOpenPicker;

    public string WallboxPhaseLabel
    {
        get
        {
            // A null NetworkWallbox gives the mono-phase label.
            var mono = NetworkWallbox == null || !NetworkWallbox.Wallbox.WallboxAttribute.EVSEIsThreePhase;
            return mono ? Localizator.Instance["WallboxMonoPhase"] : Localizator.Instance["WallboxThreePhase"];
        }
    }

    public MasterSlaveParametersViewModel(
        ISendMessages sender,
        IConnectionService connectionService,
        INetworkService networkService) : base(sender, connectionService, null)
    {
        _networkService = networkService;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync() => await NavigateBack();

    public override async Task NavigateBack()
    {
        // Pop is given the wallbox serial number as its argument.
        await Pop(NetworkWallbox.Wallbox.SerialNumber);
    }

    public override async Task OnNavigatedTo(object parameters)
    {
        try
        {
            var masterSlaveParametersDto = (MasterSlaveParametersDto)parameters;
            NetworkWallbox = masterSlaveParametersDto.NetworkWallbox;
            IsPairing = masterSlaveParametersDto.IsPairing;
            // When pairing, the address is forced to 0, so no current id is added to the list.
            // When editing with SlaveId 3, for example, 3 joins the free ids.
            var modbus = NetworkWallbox?.Wallbox?.WallboxAttribute?.SlaveId ?? default;
            if (IsPairing)
            {
                modbus = 0;
            }
            await PrepareAvailableModbusAddresses(modbus);
            PreselectModbusAddress(modbus);
        }
        catch (ConnectivityException e)
        {
            await ManageExceptionAsync(e, true, true);
            // After the connectivity error is handled, the page is left.
            await NavigateBack();
        }
        finally
        {
            // This clears the busy flag that PrepareAvailableModbusAddresses sets, whether loading
            // succeeded or failed.
            IsBusy = false;
        }
    }

    private void PreselectModbusAddress(byte modbus)
    {
        if (IsPairing)
        {
            CurrentModbusAddress = new ModbusDto(0);
            return;
        }
        // Single throws unless exactly one list entry has this value.
        CurrentModbusAddress = AvailableModbusAddresses.Single(x => x.Value == modbus);
    }

    public override async Task OnNavigatedBack(object parameters)
    {
        if (parameters is NetworkWallboxDto nw)
        {
            NetworkWallbox = nw;
            // A bare NetworkWallboxDto switches back to pairing, with the placeholder address 0.
            CurrentModbusAddress = new ModbusDto(0);
            IsPairing = true;
        }
        else if (parameters is ValueTuple<NetworkWallboxDto, bool> tuple)
        {
            NetworkWallbox = tuple.Item1;
            IsPairing = tuple.Item2;
            var modbus = NetworkWallbox?.Wallbox?.WallboxAttribute?.SlaveId;
            // The stored SlaveId is looked up in the list built on the first navigation.
            CurrentModbusAddress = AvailableModbusAddresses.Single(x => x.Value == modbus);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync() => await InnerNext();

    private async Task InnerNext()
    {
        // The value 0, which is the pairing placeholder, and negative values are rejected.
        if (CurrentModbusAddress.Value <= 0)
        {
            await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["ModbusAddressUndefined"], Localizator.Instance["Ok"]);
        }
        else if (IsPairing && CurrentModbusAddress.Value > NetworkWallbox.Network.NetworkAttributeDto.SlaveNumber)
        {
            // While pairing, the address may not exceed the network's SlaveNumber. For example, 5
            // is rejected when SlaveNumber is 4.
            await DisplayAlert(Localizator.Instance["Error"], Localizator.Instance["ModbusAddressTooLarge"], Localizator.Instance["Ok"]);
        }
        else
        {
            // The byte cast only runs after the checks, so the value is above 0 here.
            NetworkWallbox.Wallbox.WallboxAttribute.SlaveId = (byte)CurrentModbusAddress.Value;
            await GoToNextPage();
        }
    }

    private async Task GoToNextPage()
    {
        if (IsPairing)
        {
            if (NetworkWallbox.Wallbox.IsUrban())
            {
                // The next page gets a new NetworkWallboxDto built from CreateDeepCopy results
                // instead of this view model's instance.
                await PushHelper.PushChooseInternetConnectionPage(this, ChooseInternetConnectionPageDto.Create(new NetworkWallboxDto(NetworkWallbox.Network.CreateDeepCopy(), NetworkWallbox.Wallbox.CreateDeepCopy())));
            }
            else
            {
                await PushHelper.PushWifiPage(this, WifiPageDto.Create(new NetworkWallboxDto(NetworkWallbox.Network.CreateDeepCopy(), NetworkWallbox.Wallbox.CreateDeepCopy())));
            }
        }
        else
        {
            // Editing passes the same Wallbox and Network objects on without copying them.
            await PushHelper.PushSuccessPage(this, SuccessPageDto.Create(NetworkWallbox.Wallbox, NetworkWallbox.Network));
        }
    }

    private async Task PrepareAvailableModbusAddresses(byte modbus)
    {
        IsBusy = true;
        var availableModbusAddressesList = new List<ModbusDto>();
        var slaves = await _networkService.GetAvailableSlaveIds(NetworkWallbox.Network);
        // If the service returns no ids, the list stays empty apart from the current id.
        if (slaves.SafeAny())
        {
            availableModbusAddressesList = slaves.Select(x => new ModbusDto(x)).ToList();
        }

        if (modbus > 0)
        {
            availableModbusAddressesList.Add(new ModbusDto(modbus));
        }

        // Sorting is ascending. For example, free ids 5 and 2 plus current id 3 give 2, 3, 5.
        AvailableModbusAddresses = availableModbusAddressesList
            .OrderBy(x => x.Value)
            .ToList();
    }

    [RelayCommand]
    private void OpenPicker() => OnOpenPicker?.Invoke();
}

/// <summary>
/// Wraps a Modbus address; 0 stands for no address chosen.
/// </summary>
public class ModbusDto
{
    public ModbusDto(int value)
    {
        Value = value;
    }

    public int Value { get; }
}
