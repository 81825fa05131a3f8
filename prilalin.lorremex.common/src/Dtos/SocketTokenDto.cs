/*
 * Pairs a socket's token with the serial number of the device it belongs to.
 */
namespace prilalin.lorremex.common.Dtos;
public class SocketTokenDto
{
    public string Token { get; set; }
    public string SerialNumber { get; set; }
    public SocketTokenDto(string token, string serialNumber)
    {
        Token = token;
        SerialNumber = serialNumber;
    }
}
