/*
 * Pairs a network with its wallbox list, and the private constructor forces creation through the
 * Insert factories.
 */
namespace prilalin.lorremex.common.Dtos;

public class MaintenanceDto {
    public NetworkDto Network { get; }
    public IList<IWallboxDto> Wallboxes { get; set; }

    private MaintenanceDto(NetworkDto network, IList<IWallboxDto> wallboxes) {
        Network = network;
        Wallboxes = wallboxes;
    }

    /// <summary>
    /// The one-argument form supplies a new empty list, so Wallboxes is never null from this path.
    /// </summary>
    public static MaintenanceDto Insert(NetworkDto network) {
        return new MaintenanceDto(network, new List<IWallboxDto>());
    }
    
    public static MaintenanceDto Insert(NetworkDto network, IList<IWallboxDto> wallboxes) {
        return new MaintenanceDto(network, wallboxes);
    }
}
