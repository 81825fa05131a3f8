/*
 * OTA lookups by device profile, EVSE serial or CPO, plus a download of an update's raw bytes by
 * id.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface IPrilalinOtaApiResource
{
    Task<OtaContract> GetDefaultOtaDetail(string deviceProfileName, bool isAutoUpdateMode);
    Task<OtaContract> GetEvseAssignedOtaDefaultOtaDetail(string serialNumber);
    /// <summary>
    /// deviceProfileNames defaults to null when the caller gives no profile names.
    /// </summary>
    Task<IEnumerable<OtaContract>> GetCpoOtasDetail(string cpoName,
        string[] deviceProfileNames = null);
    Task<byte[]> DownloadOTAById(string updateId);
}
