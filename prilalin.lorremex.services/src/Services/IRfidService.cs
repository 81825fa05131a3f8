using prilalin.lorremex.common.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for RFID cards, the networks they belong to and their wallbox links.
    /// </summary>
    public interface IRfidService
    {
        /// <summary>
        /// The RFID events carry no payload, so listeners must read the state again.
        /// </summary>
        event EventHandler OnRfidUpdated;
        event EventHandler OnRfidDeleted;
        event EventHandler OnRfidInserted;
        event EventHandler OnRfidWallboxesUpdated;

        Task<RfidDto> GetRfidBySerialNumber(string serialNumber);

        /// <summary>
        /// Reads from the cache only when useCache is true.
        /// </summary>
        Task<RfidDto> GetUserNetworkRfid(string networkUid, string associatedUser, bool useCache = false);
        /// <summary>
        /// useCache defaults to false, so a plain call asks the remote backend.
        /// </summary>
        Task<IEnumerable<RfidDto>> GetNetworkRfids(string networkUid, bool useCache = false);

        /// <summary>
        /// Get all the wallboxes associated with an RFID in a network. This method gets the list from the local db and makes sure everything is synched with remote db
        /// </summary>
        Task<string[]> GetRfidWallboxes(string rfidSerialNumber, string networkUid);

        /// <summary>
        /// Lists the RFIDs linked to one wallbox.
        /// </summary>
        Task<IEnumerable<RfidDto>> GetWallboxRfids(string wallBoxSerialNumber);

        /// <summary>
        /// Returns the RFID of a user on a given wallbox.
        /// </summary>
        Task<RfidDto> GetUserWallboxRfid(string userEmail, string wallBoxSerialNumber);

        /// <summary>
        /// Lists every RFID of a user.
        /// </summary>
        Task<IEnumerable<RfidDto>> GetUserRfids(string userEmail);

        /// <summary>
        /// Deletes an RFID within the given network.
        /// </summary>
        Task DeleteRfid(string rfidSerialNumber, string networkUid);

        /// <summary>
        /// Unlinks a wallbox from an RFID without deleting the card.
        /// </summary>
        Task RemoveWallboxFromRfid(string rfidSerial, string wbSerialNumber);

        /// <summary>
        /// Creates the RFID in the network and links it to the given evses.
        /// </summary>
        Task CreateRfid(string networkUid, RfidDto rfidDto, string[] evses);

        /// <summary>
        /// This method assumes that you have made the update on the remote backend
        /// to avoid some conflicts we call first the UpdateWallboxFromRfid and then the remote method
        /// </summary>
        Task UpdateRfid(RfidDto rfidDto, string networkUid);

        /// <summary>
        /// Links an evse to an existing RFID.
        /// </summary>
        Task AddEvseToRfid(string rfidSerialNumber, string evseSerialNumber);

        /// <summary>
        /// Checks a card against the members already loaded, so they are not fetched again.
        /// </summary>
        Task<CheckRfidResult> CheckRfid(
            string serialNumber,
            string networkUid,
            IEnumerable<MemberDto> membersInNetwork);
    }
}
