/*
 * RFID operations. Reads go by RFID serial, EVSE, user, network, or pairs of these. There are also
 * calls to create, update and delete RFIDs and to link them to EVSEs or unlink them.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using common.Dtos;
using common.Requests;

public interface IRfidResource
{
    Task<RFIDResponseContract> GetRfid(string serialNumber);
    Task<IEnumerable<RFIDResponseContract>> GetEvseRfids(string serialNumber);
    Task<IEnumerable<RFIDResponseContract>> GetUserRfids(string userEmail);
    Task<IEnumerable<RFIDResponseContract>> GetNetworkRfids(string networkUid);
    Task<IEnumerable<RFIDResponseContract>> GetUserWallboxRfids(string userEmail, string wallBoxSerialNumber);
    Task<IEnumerable<RFIDResponseContract>> GetUserNetworkRfids(string networkUid, string userEmail);
    /// <summary>
    /// Returns a plain string array rather than contracts, and takes both a network uid and a
    /// serial.
    /// </summary>
    Task<string[]> GetRfidEvses(string networkUid, string serial);
    Task<IEnumerable<DeviceProfileContract>> GetRfidSupportedDeviceProfilesAsync();
    /// <summary>
    /// Deletion takes the network uid as well as the RFID serial. CreateRfid is likewise scoped to
    /// a network, while the update and EVSE-link calls take only the RFID serial.
    /// </summary>
    Task DeleteRfid(string networkUid, string rfidSerialNumber);
    Task RemoveEvseFromRfid(string rfidSerial, string evseSerialNumber);
    Task CreateRfid(string networkUid, RFIDContract rfidContract);
    Task UpdateRfid(string rfidSerial, UpdateRFIDRequest updateRfidRequest);
    Task AddEvseToRfid(string rfidSerial, AddEvseToRfidRequestContract rfidEvseRequest);
}
