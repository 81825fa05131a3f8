/*
 * Pairs a token with a Sockets value giving its socket type.
 */
namespace prilalin.lorremex.common.Dtos;

public class ThingsBoardTokenDto
{
    public string Token { get; set; }
    public Sockets SocketType { get; set; }
}
