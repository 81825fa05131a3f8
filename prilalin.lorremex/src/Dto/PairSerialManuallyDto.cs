/*
 * Wraps a single NetworkWallboxDto and is built only through Create, because the constructor is
 * private. The property cannot be reassigned after creation.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class PairSerialManuallyDto
    {
        private PairSerialManuallyDto(NetworkWallboxDto networkWallbox)
        {
            NetworkWallbox = networkWallbox;
        }

        public NetworkWallboxDto NetworkWallbox { get; }

        internal static PairSerialManuallyDto Create(NetworkWallboxDto networkWallbox)
        {
            return new PairSerialManuallyDto(networkWallbox);
        }
    }
}
