/*
 * Pairs a wallbox with a network and is built through Create, which passes the arguments straight
 * to the constructor. Both properties stay publicly settable, so either reference can be replaced
 * later.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class SwitchMonoPhaseThreePhaseDto
    {
        private SwitchMonoPhaseThreePhaseDto(IWallboxDto wallboxDto, NetworkDto networkDto)
        {
            WallboxDto = wallboxDto;
            NetworkDto = networkDto;
        }

        public IWallboxDto WallboxDto { get; set; }

        public NetworkDto NetworkDto { get; set; }

        public static SwitchMonoPhaseThreePhaseDto Create(IWallboxDto wallboxDto, NetworkDto networkDto)
        {
            return new SwitchMonoPhaseThreePhaseDto(wallboxDto, networkDto);
        }
    }
}
