/*
 * Groups a managed network with its wallboxes; the subclass adds a separate user wallbox list.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class NetworkWallboxesDto
    {
        public NetworkWithManagementDto Network { get; set; }
        public IList<IWallboxDto> Wallboxes { get; set; }
    }

    public class UserNetworkWallboxesDto : NetworkWallboxesDto
    {
        public IList<IWallboxDto> UserWallboxes { get; set; }
    }
}
