/*
 * Wraps a concrete List of networks and is built only through Create. The property is get-only,
 * but the list stays the caller's and can still be changed.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class SetupNetworkOrWallboxDto
    {
        private SetupNetworkOrWallboxDto(List<NetworkDto> networks)
        {
            Networks = networks;
        }

        public List<NetworkDto> Networks { get; }

        internal static SetupNetworkOrWallboxDto Create(List<NetworkDto> networks)
        {
            return new SetupNetworkOrWallboxDto(networks);
        }
    }
}
