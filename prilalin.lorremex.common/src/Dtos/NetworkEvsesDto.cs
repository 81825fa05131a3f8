/*
 * Pairs one managed network with the list of EVSEs that belong to it.
 */
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Dtos
{
    public class NetworkEvsesDto
    {
        public NetworkWithManagementDto Network { get; set; }
        public IList<IEvse> Evses { get; set; }
    }
}
