/*
 * Holds a network, a wallbox list and one of two optional extras, chosen by the factory used.
 * Create sets PairingWallbox and leaves NetworkUpdateDto null, while CreateForEdit sets
 * NetworkUpdateDto and leaves PairingWallbox null. Consumers can check which extra is non-null to
 * tell the two cases apart.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class ThreePhaseMasterSlaveDto
    {
        private ThreePhaseMasterSlaveDto(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto, NetworkWallboxDto pairingWallbox)
        {
            Network = network;
            Wallboxes = wallboxes;
            NetworkUpdateDto = networkUpdateDto;
            PairingWallbox = pairingWallbox;
        }

        public NetworkDto Network { get; }

        public NetworkUpdateDto NetworkUpdateDto { get; }

        public IList<IWallboxDto> Wallboxes { get; }

        /// <summary>
        /// PairingWallbox is the only settable property, so an instance built for editing can still
        /// be given a pairing wallbox later.
        /// </summary>
        public NetworkWallboxDto PairingWallbox { get; set; }

        internal static ThreePhaseMasterSlaveDto Create(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkWallboxDto pairingWallbox)
        {
            return new ThreePhaseMasterSlaveDto(network, wallboxes, null, pairingWallbox);
        }

        internal static ThreePhaseMasterSlaveDto CreateForEdit(NetworkDto network, IList<IWallboxDto> wallboxes, NetworkUpdateDto networkUpdateDto)
        {
            return new ThreePhaseMasterSlaveDto(network, wallboxes, networkUpdateDto, null);
        }
    }
}
