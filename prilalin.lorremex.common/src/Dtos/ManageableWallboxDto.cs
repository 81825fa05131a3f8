/*
 * Carries two get-only wallbox lists: every wallbox in a network and the manageable ones.
 */
namespace prilalin.lorremex.common.Dtos;

public class ManageableWallboxDto {
    public IList<IWallboxDto> ManageableWallboxes { get; }
    public IList<IWallboxDto> AllWallboxesInNetwork { get; }

    /// <summary>
    /// The network-wide list comes first, which is the reverse of the property order.
    /// </summary>
    public ManageableWallboxDto(IList<IWallboxDto> allWallboxesInNetwork, IList<IWallboxDto> manageableWallboxes) {
        AllWallboxesInNetwork = allWallboxesInNetwork;
        ManageableWallboxes = manageableWallboxes;
    }
}
