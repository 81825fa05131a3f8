/*
 * Drives a wiring step that maps a wallbox's three phase slots to the AC lines of its grid. On
 * navigation it builds the list of lines the grid offers: three on a three-phase grid, one
 * otherwise. It then seeds the slot selections with defaults and, outside pairing, with the lines
 * already stored on the wallbox. On a single-phase grid, tapping a slot keeps only that slot
 * selected. Next validates the selections, writes them back onto the wallbox attributes and moves
 * to the page after wiring, while Back pops using the wallbox serial number.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class MasterSlaveWiringViewModel : BaseViewModel
{
    [ObservableProperty]
    private List<WiringDto> _innerLines;

    [ObservableProperty]
    private List<WiringDto> _lines;

    [ObservableProperty]
    private bool _showL2;

    [ObservableProperty]
    private bool _showL3;

    [ObservableProperty]
    private bool _enableL1;

    [ObservableProperty]
    private WiringDto _selectedLineL1;

    [ObservableProperty]
    private WiringDto _selectedLineL2;

    [ObservableProperty]
    private WiringDto _selectedLineL3;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WallboxPhaseLabel))]
    private NetworkWallboxDto _networkWallbox;

    [ObservableProperty]
    private bool _isPairing;

    public string WallboxPhaseLabel =>
        NetworkWallbox.Wallbox.WallboxAttribute.EVSEIsThreePhase
            ? Localizator.Instance["WallboxThreePhase"]
            : Localizator.Instance["WallboxMonoPhase"];

    public MasterSlaveWiringViewModel(ISendMessages sender, IConnectionService connectionService)
        : base(sender, connectionService) { }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync()
    {
        await NavigateBack();
    }

    public override async Task NavigateBack()
    {
        await Pop(NetworkWallbox.Wallbox.SerialNumber);
    }

    public override Task OnNavigatedTo(object parameters)
    {
        var dto = (MasterSlaveWiringDto)parameters;
        NetworkWallbox = dto.NetworkWallbox;

        var innerLines = NetworkWallbox.Network.NetworkAttributeDto.GridIsThreePhase
            ? new List<WiringDto>
            {
                new() { Description = "L1", Value = AcPhaseLineId.L1 },
                new() { Description = "L2", Value = AcPhaseLineId.L2 },
                new() { Description = "L3", Value = AcPhaseLineId.L3 },
            }
            : new List<WiringDto> { new() { Description = "L1", Value = AcPhaseLineId.L1 } };

        InnerLines = innerLines;
        // Both properties hold the same list instance, so the selections taken from Lines are the
        // same objects that IsValidWirings compares.
        Lines = InnerLines;
        // On a three-phase grid the slots default to L1, L2 and L3 in order. On a single-phase
        // grid ElementAtOrDefault returns null for indexes 1 and 2, so every slot falls back to
        // L1.
        SelectedLineL3 =
            InnerLines.ElementAtOrDefault(2) ?? InnerLines.First();
        SelectedLineL2 =
            InnerLines.ElementAtOrDefault(1) ?? InnerLines.First();
        SelectedLineL1 = InnerLines.First();

        // Slot one can be edited when either the grid or the charger is three-phase. Slots two and
        // three are shown only for a three-phase charger.
        EnableL1 =
            NetworkWallbox.Network.NetworkAttributeDto.GridIsThreePhase
            || NetworkWallbox.Wallbox.WallboxAttribute.EVSEIsThreePhase;
        ShowL2 = ShowL3 = NetworkWallbox.Wallbox.WallboxAttribute.EVSEIsThreePhase;
        IsPairing = dto.IsPairing;
        // Outside pairing, each stored line other than None replaces its default. Single requires
        // exactly one entry of Lines with that value.
        if (!IsPairing)
        {
            if (NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId1 != AcPhaseLineId.None)
            {
                SelectedLineL1 = Lines.Single(x =>
                    x.Value == NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId1
                );
            }
            if (NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId2 != AcPhaseLineId.None)
            {
                SelectedLineL2 = Lines.Single(x =>
                    x.Value == NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId2
                );
            }
            if (NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId3 != AcPhaseLineId.None)
            {
                SelectedLineL3 = Lines.Single(x =>
                    x.Value == NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId3
                );
            }
        }

        return base.OnNavigatedTo(parameters);
    }

    [RelayCommand]
    private void SelectWiring(object index)
    {
        InnerSelectWiring(index);
    }

    /// <summary>
    /// Acts only on a single-phase grid. The tapped slot index, parsed from the text of the command
    /// parameter, keeps its selection and the other two slots are cleared. Example: index "1" with
    /// L2 selected sets L1 and L3 to null. An unparsable index, an index outside 0 to 2, or an
    /// empty tapped slot changes nothing.
    /// </summary>
    private void InnerSelectWiring(object index)
    {
        if (NetworkWallbox.Network.NetworkAttributeDto.GridIsThreePhase)
        {
            return;
        }

        if (!int.TryParse(index.ToString(), out var i))
        {
            return;
        }

        switch (i)
        {
            case 0:
                if (SelectedLineL1 is not null)
                {
                    SelectedLineL2 = null;
                    SelectedLineL3 = null;
                    return;
                }

                break;
            case 1:
                if (SelectedLineL2 is not null)
                {
                    SelectedLineL1 = null;
                    SelectedLineL3 = null;
                    return;
                }

                break;
            // This case has no return, but break reaches the same end of the method.
            case 2:
                if (SelectedLineL3 is not null)
                {
                    SelectedLineL2 = null;
                    SelectedLineL1 = null;
                }

                break;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync()
    {
        await InnerNext();
    }

    private async Task InnerNext()
    {
        // When the selections are invalid, a warning is shown and the wallbox attributes are left
        // untouched.
        if (!IsValidWirings())
        {
            await DisplayAlert(
                Localizator.Instance["Warning"],
                Localizator.Instance["WiringNotValid"],
                Localizator.Instance["Ok"]
            );
            return;
        }

        // A cleared slot stores no line on the charger.
        if (SelectedLineL1 is not null)
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId1 = SelectedLineL1.Value;
        }
        else
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId1 = AcPhaseLineId.None;
        }

        if (SelectedLineL2 is not null)
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId2 = SelectedLineL2.Value;
        }
        else
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId2 = AcPhaseLineId.None;
        }

        if (SelectedLineL3 is not null)
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId3 = SelectedLineL3.Value;
        }
        else
        {
            NetworkWallbox.Wallbox.WallboxAttribute.AcPhaseLineId3 = AcPhaseLineId.None;
        }

        // Navigation happens only after all three slot attributes have been written.
        await PushHelper.PushNextPageAfterWiring(this, NetworkWallbox, IsPairing);
    }

    /// <summary>
    /// The rules depend on the phases of the grid and the charger. When both are three-phase, the
    /// three slots must hold different lines; WiringDto does not override Equals, so this compares
    /// the instances from the shared list. A three-phase grid with a single-phase charger needs
    /// slot one set. On a single-phase grid, a set slot one requires slots two and three to be
    /// empty.
    /// </summary>
    private bool IsValidWirings()
    {
        if (
            NetworkWallbox.Network.NetworkAttributeDto.GridIsThreePhase
            && NetworkWallbox.Wallbox.WallboxAttribute.EVSEIsThreePhase
        )
        {
            return
                !SelectedLineL1.Equals(SelectedLineL2)
                && !SelectedLineL2.Equals(SelectedLineL3)
                && !SelectedLineL1.Equals(SelectedLineL3);
        }

        if (NetworkWallbox.Network.NetworkAttributeDto.GridIsThreePhase)
        {
            return SelectedLineL1 != null;
        }

        if (SelectedLineL1 == null)
        {
            if (SelectedLineL2 == null)
            {
                return SelectedLineL1 == null && SelectedLineL2 == null;
            }
            else
            {
                return SelectedLineL1 == null && SelectedLineL3 == null;
            }
        }
        else
        {
            return SelectedLineL2 == null && SelectedLineL3 == null;
        }
    }
}
