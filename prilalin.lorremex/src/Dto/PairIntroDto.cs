/*
 * Holds a network and a list of wallboxes and is built only through Create. The list is kept as
 * the caller's own reference, so later changes to that list show up here.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class PairIntroDto
    {
        private PairIntroDto(NetworkDto network, IList<IWallboxDto> wallboxes)
        {
            Network = network;
            Wallboxes = wallboxes;
        }

        public NetworkDto Network { get; }

        public IList<IWallboxDto> Wallboxes { get; set; }

        internal static PairIntroDto Create(NetworkDto network, IList<IWallboxDto> wallboxes)
        {
            return new PairIntroDto(network, wallboxes);
        }
    }
}
