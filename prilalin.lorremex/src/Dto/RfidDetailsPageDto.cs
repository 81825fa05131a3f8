/*
 * Gathers the data for an RFID details view: the RFID, its network, wallboxes, members, device
 * profile names and whether this RFID is the last one.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    public class RfidDetailsPageDto
    {
        private RfidDetailsPageDto(IEnumerable<IWallboxDto> wallboxes, IEnumerable<MemberDto> members, NetworkDto network, RfidDto rfid, bool isLastRfid, string[] rfidDeviceProfiles)
        {
            Wallboxes = wallboxes;
            Members = members;
            Network = network;
            Rfid = rfid;
            IsLastRfid = isLastRfid;
            RfidDeviceProfiles = rfidDeviceProfiles;
        }

        public RfidDto Rfid { get; }

        public NetworkDto Network { get; }

        public IEnumerable<IWallboxDto> Wallboxes { get; }

        public IEnumerable<MemberDto> Members { get; }

        /// <summary>
        /// IsLastRfid is the only property that can change after creation; all the others are
        /// fixed.
        /// </summary>
        public bool IsLastRfid { get; set; }

        public string[] RfidDeviceProfiles { get; }

        /// <summary>
        /// The parameter order here (network, members, wallboxes, ...) differs from the private
        /// constructor's (wallboxes, members, network, ...). Create reorders the arguments, so
        /// callers follow this signature.
        /// </summary>
        public static RfidDetailsPageDto Create(NetworkDto network, IEnumerable<MemberDto> members, IEnumerable<IWallboxDto> wallboxes, RfidDto rfid, bool isLastRfid, string[] rfidDeviceProfiles)
        {
            return new RfidDetailsPageDto(wallboxes, members, network, rfid, isLastRfid, rfidDeviceProfiles);
        }
    }
}
