/*
 * Device profile queries by serial number. The RFID-supported profiles come back as a string
 * array, and here useCache defaults to false, unlike ICountriesService.
 */
namespace prilalin.lorremex.services.Services;

using System.Threading.Tasks;
using common.Dtos;

public interface IDeviceProfileService
{
    #region GET

    Task<DeviceProfileDto> GetDeviceProfileIdAsync(string serial);
    Task<string[]> GetRfidSupportedDeviceProfilesAsync(bool useCache = false);
    Task<bool> WallboxSupportRfid(string wallboxSerialNumber);

    #endregion
}
