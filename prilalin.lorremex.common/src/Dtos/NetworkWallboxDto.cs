/*
 * Pairs a network with one wallbox and keeps the wallbox's operating mode as a read-only value.
 * The mode comes from the caller or from the wallbox's attribute, and it is set only in a
 * constructor.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos
{
    public class NetworkWallboxDto
    {
        public NetworkWallboxDto(NetworkDto network, EVSEOperationgMode operatingMode)
        {
            Network = network;
            // OperatingMode must be set before the initializer below, because the new wallbox
            // attribute copies its mode from it.
            OperatingMode = operatingMode;
            Wallbox = new WallboxDto
            {
                WallboxAttribute = new WallboxAttributeDto
                {
                    OperationgMode = OperatingMode
                }
            };
        }
        public NetworkWallboxDto(NetworkDto network, IWallboxDto wallbox)
        {
            Network = network;
            Wallbox = wallbox;
            // Needs a wallbox with a non-null WallboxAttribute; replacing Wallbox later does not
            // update this mode.
            OperatingMode = wallbox.WallboxAttribute.OperationgMode;
        }
        public NetworkDto Network { get; }
        public IWallboxDto Wallbox { get; set; }
        public EVSEOperationgMode OperatingMode { get; }
        public bool ComingFromStandalone { get; set; }

        /// <summary>
        /// Both paths use a placeholder network with an empty attribute DTO; without an argument
        /// the wallbox is empty too, and its mode becomes OperatingMode.
        /// </summary>
        public static NetworkWallboxDto Create(IWallboxDto wallboxDto = null)
        {
            if (wallboxDto != null)
            {
                return new NetworkWallboxDto(new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto() }, wallboxDto);
            }
            return new NetworkWallboxDto(new NetworkDto { NetworkAttributeDto = new NetworkAttributeDto() }, new WallboxDto { WallboxAttribute = new WallboxAttributeDto() });
        }

        public override string ToString()
        {
            return $"{nameof(Network)}: {Network}, {nameof(Wallbox)}: {Wallbox}, {nameof(OperatingMode)}: {OperatingMode}";
        }
    }
}
