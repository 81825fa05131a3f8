using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the network layout page. CreateForEdit changes the layout of an existing network
/// (NetworkUpdateDto set, no pairing wallbox); CreateForPairing chooses the layout while a
/// wallbox is being added. Options is never null.
/// </summary>
public class ChooseNetworkLayoutDto
{
    public NetworkDto Network { get; }
    public IList<IWallboxDto> Wallboxes { get; }
    public NetworkUpdateDto NetworkUpdateDto { get; }
    public NetworkWallboxDto PairingWallbox { get; }
    public ChooseNetworkLayoutOptionsDto Options { get; }

    private ChooseNetworkLayoutDto(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto,
        NetworkWallboxDto pairingWallbox, ChooseNetworkLayoutOptionsDto options)
    {
        Network = network;
        Wallboxes = wallboxes;
        NetworkUpdateDto = networkUpdateDto;
        PairingWallbox = pairingWallbox;
        Options = options ?? new ChooseNetworkLayoutOptionsDto();
    }

    internal static ChooseNetworkLayoutDto CreateForEdit(NetworkDto network, IList<IWallboxDto> wallboxes,
        NetworkUpdateDto networkUpdate, ChooseNetworkLayoutOptionsDto optionDto = null)
    {
        return new ChooseNetworkLayoutDto(network, wallboxes, networkUpdate, null, optionDto);
    }

    internal static ChooseNetworkLayoutDto CreateForPairing(NetworkWallboxDto pairingWallbox, IList<IWallboxDto> wallboxes,
        ChooseNetworkLayoutOptionsDto optionDto = null)
    {
        return new ChooseNetworkLayoutDto(pairingWallbox.Network, wallboxes, null, pairingWallbox, optionDto);
    }
}

/// <summary>
/// Which layouts the page offers: ForceLockingLayoutChoice locks every layout but the current
/// one; otherwise the listed types are locked.
/// </summary>
public class ChooseNetworkLayoutOptionsDto
{
    public bool ForceLockingLayoutChoice { get; set; }
    public NetworkType[] NetworkTypesToLockChoice { get; set; } = Array.Empty<NetworkType>();
}
