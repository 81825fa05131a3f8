/*
 * Remote operations on a single EVSE, keyed by serial number. They cover attributes, registration,
 * maintenance, CPO links, OTA assignment, tokens and the user relation.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;
using ApiContracts.Request;
using common.Dtos;

public interface IEvseApiResource
{
    Task RemoveUserEvseRelation(string networkUid, string userEmail, string serialNumber);
    Task<bool> IsEvseRemotelyActive(string serialNumber);
    Task<IEnumerable<SocketTokenDto>> GetEvseTokens(string serialNumber);
    Task UpdateEvseAttributes(string localWallboxSerialNumber, UpdateEvseRequestContract req);
    /// <summary>
    /// Takes the same arguments as UpdateEvseAttributes, so the caller chooses between the two only
    /// by which method it calls.
    /// </summary>
    Task UpdateEvseAttributesWhenPairing(string localWallboxSerialNumber, UpdateEvseRequestContract req);
    Task<EvseContract> GetEvseBySerial(string serialNumber);
    Task RegisterEvse(RegisterEvseRequestContract registerEvseRequestContract);
    Task<bool> IsEvseInMaintenance(string serialNumber);
    Task DeleteEvseCpo(string serialNumber);
    Task<DeviceVersionContract> AssignOta(string serialNumber, AssignOtaToDeviceRequestContract contract);
    Task<CpoContract> GetEvseCpo(string serialNumber);
    Task RemoveEvseInMaintenance(string serialNumber);
    /// <summary>
    /// Unlike RemoveEvseInMaintenance, this method also takes the network uid and returns a bool.
    /// </summary>
    Task<bool> PutEvseInMaintenance(string networkUid, string serialNumber);
    /// <summary>
    /// Generic over PatchEvseRequestContract, so any derived patch type can go through this one
    /// method.
    /// </summary>
    Task PatchEvseAttributes<T>(string serialNumber, T req) where T : PatchEvseRequestContract;
    Task UpdateEvseRechargeModality(string serialNumber, UpdateEvseRechargeModalityContract contract);
}
