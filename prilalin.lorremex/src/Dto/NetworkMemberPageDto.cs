/*
 * Gathers what the network member page shows: the network, its wallboxes, members, RFID entries,
 * RFID device profiles and whether RFID is shown. All properties are get-only.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto;
internal class NetworkMemberPageDto
{
    public NetworkDto Network { get; }
    public IEnumerable<IWallboxDto> Wallboxes { get; }
    public IEnumerable<MemberDto> Members { get; }
    
    public IEnumerable<RfidDto> Rfids { get; }
    
    public string[] RfidDeviceProfiles { get; }
    
    /// <summary>
    /// Passed in by the caller rather than derived from Rfids, so it can be false even when RFID
    /// entries exist.
    /// </summary>
    public bool ShowRfid { get; }

    private NetworkMemberPageDto(NetworkDto network, IEnumerable<IWallboxDto> wallboxes, IEnumerable<MemberDto> members, IEnumerable<RfidDto> rfids, string[] rfidDeviceProfiles, bool showRfid)
    {
        Wallboxes = wallboxes;
        Members = members;
        Rfids = rfids;
        RfidDeviceProfiles = rfidDeviceProfiles;
        ShowRfid = showRfid;
        Network = network;
    }

    internal static NetworkMemberPageDto Create(NetworkDto network, IEnumerable<IWallboxDto> wallboxes, IEnumerable<MemberDto> members, IEnumerable<RfidDto> rfids, string[] rfidDeviceProfiles, bool showRfid)
    {
        return new NetworkMemberPageDto(network, wallboxes, members, rfids, rfidDeviceProfiles, showRfid);
    }
}
