/*
 * Pairs a wallbox with its optional network, operating mode and admin flag. Wallbox starts null
 * despite its non-nullable type.
 */
using prilalin.lorremex.common.BleModel;

namespace prilalin.lorremex.common.Dtos
{
    public class FavoritesDto
    {
        public NetworkDto? Network { get; set; }
        public IWallboxDto Wallbox { get; set; } = null!;
        public EVSEOperationgMode OperatingMode { get; set; }
        public bool IsAdmin { get; set; }
    }
}
