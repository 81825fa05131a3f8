/*
 * Wraps a single wallbox for a page. The constructor is private, so Create is the only way to
 * build one.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

public class BlockUnblockPairDto
{
    public NetworkWallboxDto NetworkWallbox { get; }

    private BlockUnblockPairDto(NetworkWallboxDto networkWallbox)
    {
        NetworkWallbox = networkWallbox;
    }

    internal static BlockUnblockPairDto Create(NetworkWallboxDto networkWallbox)
    {
        return new BlockUnblockPairDto(networkWallbox);
    }
}
