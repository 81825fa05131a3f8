/*
 * Identifies the user behind a socket charge session by account details and by the RFID name and
 * serial number used.
 */
namespace prilalin.lorremex.common.Dtos;
public class SocketChargeSessionUserDto
{
    public string UserId { get; set; }
    public string UserEmail { get; set; }
    public string UserName { get; set; }
    public string UserSurname { get; set; }
    public string RFIDName { get; set; }
    public string RFIDSerialNumber { get; set; }

}
