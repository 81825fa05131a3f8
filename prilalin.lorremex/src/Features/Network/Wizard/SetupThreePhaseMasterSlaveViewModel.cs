/*
 * Shows three editable per-phase current limits, checks them and writes them onto the network's
 * master wallbox before moving on. OnNavigatedTo fills the private properties from the navigation
 * DTO, and the Master getter reads them, so it must run before Next. Next wraps InnerNext, which
 * checks each text against the range MinPhaseCurrent to MaxPhaseCurrent, passes the accepted
 * values to CurrentHelper, then either pushes the next pairing page or applies the edit. The
 * static range helpers are public and keep no state.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Wizard;

/// <summary>
/// Per-phase maximum current (A) of a master/slave network on a three-phase grid, stored on the
/// master as GridMaxCurrentL1..L3 in mA. Follows the master/slave power page.
/// </summary>
public partial class SetupThreePhaseMasterSlaveViewModel : BaseViewModel
{
    private readonly INetworkService _networkService;
    private readonly IMaintenanceService _maintenanceService;

    /// <summary>
    /// True only when an update DTO is carried and no wallbox is being paired; a pairing run that
    /// carries an update DTO still takes the pairing path.
    /// </summary>
    [ObservableProperty] private bool _isEditMode;
    /// <summary>
    /// Held as text so the entry can be edited freely; the three values are parsed only in
    /// InnerNext.
    /// </summary>
    [ObservableProperty] private string _maxCurrL1;
    [ObservableProperty] private string _maxCurrL2;
    [ObservableProperty] private string _maxCurrL3;

    private NetworkDto Network { get; set; }
    private IList<IWallboxDto> Wallboxes { get; set; }
    private NetworkUpdateDto NetworkUpdateDto { get; set; }
    private NetworkWallboxDto PairingWallbox { get; set; }

    public SetupThreePhaseMasterSlaveViewModel(ISendMessages sender, IConnectionService connectionService,
        INetworkService networkService, IMaintenanceService maintenanceService) : base(sender, connectionService)
    {
        _networkService = networkService;
        _maintenanceService = maintenanceService;
    }

    /// <summary>
    /// The wallbox being paired comes first; otherwise the first wallbox in master mode, or null
    /// when there is none.
    /// </summary>
    private IWallboxDto Master => PairingWallbox?.Wallbox ?? Wallboxes.FirstOrDefault(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.MasterMode);

    public override Task OnNavigatedTo(object parameters)
    {
        var dto = (ThreePhaseMasterSlaveDto)parameters;
        Network = dto.Network;
        Wallboxes = dto.Wallboxes ?? new List<IWallboxDto>();
        NetworkUpdateDto = dto.NetworkUpdateDto;
        PairingWallbox = dto.PairingWallbox;
        IsEditMode = NetworkUpdateDto is not null && PairingWallbox is null;

        // The master's stored limits are shown; without them the chargers' power is split evenly,
        // e.g. 22 kW gives 31 A on each phase.
        var master = Master;
        // The even split is computed even when the master has stored limits, since each phase
        // falls back on its own.
        var even = PhasesCurrentDto.CreateForThreePhase(Network.NetworkAttributeDto.ChargersMaxPower);
        MaxCurrL1 = ToAmpereText(master?.WallboxAttribute.GridMaxCurrentL1 ?? 0, even.ChargersMaxCurrentL1);
        MaxCurrL2 = ToAmpereText(master?.WallboxAttribute.GridMaxCurrentL2 ?? 0, even.ChargersMaxCurrentL2);
        MaxCurrL3 = ToAmpereText(master?.WallboxAttribute.GridMaxCurrentL3 ?? 0, even.ChargersMaxCurrentL3);

        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Question()
    {
        await DisplayAlert(Localizator.Instance["Info"], Localizator.Instance["WizardPhasesLimitInfo"], Localizator.Instance["Ok"]);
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
            // Validation, storing and navigation errors all go to the shared handler; no busy
            // state is set here, so none needs clearing.
            await ManageExceptionAsync(e);
        }
    }

    private async Task InnerNext()
    {
        // The bound follows the supply power, while the proposed values follow the chargers'
        // power.
        var max = MaxPhaseCurrent(Network);
        // The checks stop at the first bad phase and one alert gives the whole accepted range;
        // nothing is stored and the page stays.
        if (!IsPhaseCurrentValid(MaxCurrL1, max, out var l1) ||
            !IsPhaseCurrentValid(MaxCurrL2, max, out var l2) ||
            !IsPhaseCurrentValid(MaxCurrL3, max, out var l3))
        {
            await DisplayAlert(Localizator.Instance["Error"],
                string.Format(Localizator.Instance["ThreePhaseCurrentOutOfRange"], MinPhaseCurrent, max), Localizator.Instance["Ok"]);
            return;
        }

        var master = Master;
        if (master is not null)
        {
            // Only a found master receives the values; with none, the flow still moves on.
            CurrentHelper.BuildGridPhases(master, PhasesCurrentDto.CreateWithPhases(l1, l2, l3));
        }

        if (!IsEditMode)
        {
            // Create and pairing runs go to the next pairing page with the master, which may be
            // null.
            await MasterSlaveConfigurationSteps.PushNextPairingPage(this, Network, master);
            return;
        }

        // Edit mode hands the network, wallboxes and update DTO to the shared edit step instead of
        // opening another page.
        await MasterSlaveConfigurationSteps.ApplyEdit(this, _networkService, _maintenanceService, Network, Wallboxes, NetworkUpdateDto);
    }

    /// <summary>
    /// A phase must carry at least the smallest charging current of a wallbox (6.5 A, so 7 A in
    /// whole ampere).
    /// </summary>
    public const uint MinPhaseCurrent = (NetworkConfigurationService.WallboxMinCurrentmA + 999) / 1000;

    /// <summary>
    /// The network's supply power split over three phases, e.g. 22 kW gives 31 A; a network without
    /// a supply power yet is bounded by the largest three-phase supply.
    /// </summary>
    public static uint MaxPhaseCurrent(NetworkDto network)
    {
        var supply = network.NetworkAttributeDto.SupplyMaxPower > 0
            ? network.NetworkAttributeDto.SupplyMaxPower
            : NetworkConfigurationService.TriphaseMaxPower;
        // Math.Max keeps the bound at least MinPhaseCurrent, so the accepted range is never empty,
        // even for a very small supply.
        return Math.Max(MinPhaseCurrent, PhasesCurrentDto.CreateForThreePhase(supply).ChargersMaxCurrentL1);
    }

    public static bool IsPhaseCurrentValid(string text, uint max, out uint ampere)
    {
        ampere = 0;
        // NumberStyles.None accepts only digits after trimming: "16" passes, while "16.5", "-3",
        // "+7", "1,000" and an empty or null text fail.
        if (!uint.TryParse(text?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ||
            value < MinPhaseCurrent || value > max)
        {
            return false;
        }

        ampere = value;
        return true;
    }

    private static string ToAmpereText(uint storedMilliampere, uint fallbackAmpere)
    {
        // Stored milliampere is truncated to whole ampere, so 16500 gives 16, not 17; zero means
        // nothing is stored.
        var ampere = storedMilliampere > 0 ? storedMilliampere / 1000 : fallbackAmpere;
        // A zero result leaves the field empty instead of showing "0".
        return ampere > 0 ? ampere.ToString(CultureInfo.InvariantCulture) : string.Empty;
    }
}
