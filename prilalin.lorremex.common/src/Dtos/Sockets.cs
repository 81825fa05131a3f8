/*
 * Socket position: 1 primary, 2 secondary, 0 unknown; the rest are aliases.
 */
namespace prilalin.lorremex.common.Dtos;

public enum Sockets
{
    Unknown = 0,
    Primary = 1,
    Secondary = 2,
    Left = Primary,
    Right = Secondary,
    Socket1 = Primary,
    Socket2 = Secondary,
    CCS1 = Primary,
}
