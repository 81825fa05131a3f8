/*
 * Bundles a network with a sequence of wallboxes and is built only through the static Create
 * factory, because the constructor is private. Both references are stored as passed.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class NewNetworkMemberPageDto
    {
        private NewNetworkMemberPageDto(NetworkDto network, IEnumerable<IWallboxDto> wallboxes)
        {
            Network = network;
            Wallboxes = wallboxes;
        }

        public NetworkDto Network { get; }

        /// <summary>
        /// Unlike Network, this property can be reassigned after creation.
        /// </summary>
        public IEnumerable<IWallboxDto> Wallboxes { get; set; }

        internal static NewNetworkMemberPageDto Create(NetworkDto network, IEnumerable<IWallboxDto> wallboxes)
        {
            return new NewNetworkMemberPageDto(network, wallboxes);
        }
    }
}
