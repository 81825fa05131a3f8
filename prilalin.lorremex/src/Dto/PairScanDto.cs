/*
 * Holds a network and a list of wallboxes and is built only through Create. Both properties are
 * get-only, but the list can still be changed through its IList interface.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class PairScanDto
    {
        private PairScanDto(NetworkDto network, IList<IWallboxDto> wallboxes)
        {
            Network = network;
            Wallboxes = wallboxes;
        }

        public NetworkDto Network { get; }

        public IList<IWallboxDto> Wallboxes { get; }

        internal static PairScanDto Create(NetworkDto network, IList<IWallboxDto> wallboxes)
        {
            return new PairScanDto(network, wallboxes);
        }
    }
}
