using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;

/// <summary>
/// Power of a master/slave network, held by its master: the total power the chargers may draw
/// (kW) and the number of slaves, which also bounds the slaves' Modbus addresses. A three-phase
/// grid goes on to the per-phase currents; a single-phase one gets its L1 current from the power.
/// Opened from the layout page for a network's first master (pairing) or to edit the layout.
/// </summary>
public partial class MasterSlaveConfigPowerViewModel : BaseViewModel
{
    /// <summary>
    /// Modbus slave addresses run from 1 to 247.
    /// </summary>
    public const int MaxSlaveNumber = 247;

    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;

    [ObservableProperty] private string _chargersMaxPowerKw;
    [ObservableProperty] private string _slaveNumber;
    [ObservableProperty] private bool _isEditMode;

    private NetworkDto Network { get; set; }
    private IList<IWallboxDto> Wallboxes { get; set; }
    private NetworkUpdateDto NetworkUpdateDto { get; set; }
    private NetworkWallboxDto PairingWallbox { get; set; }

    public MasterSlaveConfigPowerViewModel(ISendMessages sender, IConnectionService connectionService,
        INetworkService networkService, IMaintenanceService maintenanceService) : base(sender, connectionService)
    {
        _networkService = networkService;
        _maintenanceService = maintenanceService;
    }

    public override Task OnNavigatedTo(object parameters)
    {
        var dto = (MasterSlaveConfigPowerDto)parameters;
        Network = dto.Network;
        Wallboxes = dto.Wallboxes ?? new List<IWallboxDto>();
        NetworkUpdateDto = dto.NetworkUpdateDto;
        PairingWallbox = dto.PairingWallbox;
        IsEditMode = NetworkUpdateDto is not null && PairingWallbox is null;

        // A network without a chargers' power yet starts from its supply power.
        var power = Network.NetworkAttributeDto.ChargersMaxPower > 0
            ? Network.NetworkAttributeDto.ChargersMaxPower
            : Network.NetworkAttributeDto.SupplyMaxPower;
        ChargersMaxPowerKw = power > 0 ? (power / 1000m).ToString(CultureInfo.InvariantCulture) : string.Empty;
        SlaveNumber = Math.Max(Network.NetworkAttributeDto.SlaveNumber, MinSlaveNumber(Wallboxes)).ToString(CultureInfo.InvariantCulture);

        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Back()
    {
        await NavigateBack();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Next()
    {
        try
        {
            await InnerNext();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    private async Task InnerNext()
    {
        var (minPower, maxPower) = PowerRange(Network);
        if (!TryParseKilowatt(ChargersMaxPowerKw, out var power) || power < minPower || power > maxPower)
        {
            await DisplayAlert(Localizator.Instance["Error"],
                string.Format(Localizator.Instance["MasterSlavePowerOutOfRange"], minPower / 1000d, maxPower / 1000d), Localizator.Instance["Ok"]);
            return;
        }

        var minSlaves = MinSlaveNumber(Wallboxes);
        if (!IsSlaveNumberValid(SlaveNumber, minSlaves, out var slaveNumber))
        {
            await DisplayAlert(Localizator.Instance["Error"],
                string.Format(Localizator.Instance["MasterSlaveSlaveNumberOutOfRange"], minSlaves, MaxSlaveNumber), Localizator.Instance["Ok"]);
            return;
        }

        Network.NetworkAttributeDto.ChargersMaxPower = power;
        Network.NetworkAttributeDto.SlaveNumber = slaveNumber;
        var master = PairingWallbox?.Wallbox ?? Wallboxes.FirstOrDefault(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.MasterMode);
        var networkUpdateDto = NetworkUpdateDto?.UpdateChargersMaxPower().UpdateSlaveNumber();

        if (Network.NetworkAttributeDto.GridIsThreePhase)
        {
            await PushHelper.PushSetupThreePhaseMasterSlave(this, IsEditMode
                ? ThreePhaseMasterSlaveDto.CreateForEdit(Network, Wallboxes, networkUpdateDto)
                : ThreePhaseMasterSlaveDto.Create(Network, Wallboxes, new NetworkWallboxDto(Network, master)));
            return;
        }

        // Single-phase grid: all of the power is current on L1, e.g. 7.4 kW gives 32 A.
        if (master is not null)
        {
            CurrentHelper.BuildGridPhases(master, PhasesCurrentDto.CreateForMonoPhase(power));
        }

        if (!IsEditMode)
        {
            await MasterSlaveConfigurationSteps.PushNextPairingPage(this, Network, master);
            return;
        }

        await MasterSlaveConfigurationSteps.ApplyEdit(this, _networkService, _maintenanceService, Network, Wallboxes, networkUpdateDto);
    }

    /// <summary>
    /// From the smallest supply of the grid type up to the network's supply power; a network
    /// without a supply power yet is bounded by the largest supply of its grid type. In W.
    /// </summary>
    public static (uint Min, uint Max) PowerRange(NetworkDto network)
    {
        var attributes = network.NetworkAttributeDto;
        uint min = attributes.GridIsThreePhase ? NetworkConfigurationService.TriphaseMinPower : NetworkConfigurationService.MonophaseMinPower;
        uint max = attributes.SupplyMaxPower > 0
            ? attributes.SupplyMaxPower
            : attributes.GridIsThreePhase ? NetworkConfigurationService.TriphaseMaxPower : NetworkConfigurationService.MonophaseMaxPower;
        return (min, Math.Max(min, max));
    }

    /// <summary>
    /// At least one slave, and never fewer than the slaves the network already holds.
    /// </summary>
    public static int MinSlaveNumber(IEnumerable<IWallboxDto> wallboxes) =>
        Math.Max(1, wallboxes?.Count(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.SlaveMode) ?? 0);

    public static bool IsSlaveNumberValid(string text, int minSlaves, out byte slaveNumber)
    {
        slaveNumber = 0;
        if (!int.TryParse(text?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ||
            value < minSlaves || value > MaxSlaveNumber)
        {
            return false;
        }

        slaveNumber = (byte)value;
        return true;
    }

    /// <summary>
    /// Accepts "7.4" or "7,4" kW and gives W.
    /// </summary>
    public static bool TryParseKilowatt(string text, out uint watt)
    {
        watt = 0;
        if (string.IsNullOrWhiteSpace(text) ||
            !decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var kilowatt) ||
            kilowatt > uint.MaxValue / 1000m)
        {
            return false;
        }

        watt = (uint)Math.Round(kilowatt * 1000m);
        return true;
    }
}
