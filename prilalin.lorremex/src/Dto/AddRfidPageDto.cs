using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;

/// <summary>
/// Input of the add-RFID page: the network, its wallboxes and members (to associate the card
/// with), and the device profiles that accept RFID cards.
/// </summary>
public class AddRfidPageDto
{
    public NetworkDto Network { get; }
    public IEnumerable<IWallboxDto> Wallboxes { get; }
    public IEnumerable<MemberDto> Members { get; }
    public string[] RfidDeviceProfiles { get; }

    private AddRfidPageDto(NetworkDto network, IEnumerable<IWallboxDto> wallboxes, IEnumerable<MemberDto> members, string[] rfidDeviceProfiles)
    {
        Network = network;
        Wallboxes = wallboxes;
        Members = members;
        RfidDeviceProfiles = rfidDeviceProfiles;
    }

    internal static AddRfidPageDto Create(NetworkDto network, IEnumerable<IWallboxDto> wallboxes, IEnumerable<MemberDto> members, string[] rfidDeviceProfiles)
    {
        return new AddRfidPageDto(network, wallboxes, members, rfidDeviceProfiles);
    }
}
