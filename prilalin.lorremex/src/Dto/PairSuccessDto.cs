/*
 * Carries one NetworkWallboxDto, which is set once through Create and cannot be replaced
 * afterwards.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class PairSuccessDto
    {
        private PairSuccessDto(NetworkWallboxDto networkWallbox)
        {
            NetworkWallbox = networkWallbox;
        }

        public NetworkWallboxDto NetworkWallbox { get; }

        internal static PairSuccessDto Create(NetworkWallboxDto networkWallbox)
        {
            return new PairSuccessDto(networkWallbox);
        }
    }
}
