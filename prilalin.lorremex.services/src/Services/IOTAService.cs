using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Responses;
using prilalin.lorremex.repositories.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// OTA (over the air) management service
    /// </summary>    
    public interface IOTAService
    {
        /// <summary>
        /// Raised when a firmware has been locally download
        /// </summary>
        event EventHandler OnDownloadCompleted;

        /// <summary>
        /// Raised when a firmware has been assigned to a Wallbox
        /// </summary>
        event EventHandler OnOtaAssigned;

        /// <summary>
        /// Download the OTA firmware if it is needed for the Wallbox
        /// </summary>
        /// <param name="fw">Firmware object, represents the firmware to download</param>
        /// <exception cref="ApplicationBaseException">
        /// If the firmware is already updateable, this exception is thrown.
        /// The exception type will be <see cref="ApplicationLayerException"/> and the <see cref="ApplicationBaseException.Error"/> will be <see cref="ApplicationErrorType.OtaNotNew"/>
        /// </exception>
        Task DownloadOTAAsync(Firmware fw);

        /// <summary>
        /// Returns the information related to the current stored ota updates
        /// </summary>
        /// <returns>List of firmwares, Empty if there aren't updates</returns>
        Task<IEnumerable<WallboxVersionDto>> CurrentStoredUpdateAsync();

        /// <summary>
        /// Returns the information about the devices updates (wallbox, firmware version, ...)        
        /// This methond dispatchs the request to the repository and retrieves the stored information,
        /// if the request fails, loads the default (preinstalled) firmwares      
        ///  
        /// The result contains the FirmwareVersionStatus that mean:
        /// * Update is not needed
        /// * Ready to Update (means that is in the SD card)
        /// * Up to Date (means that the firmware is already installed)
        /// * ...
        /// </summary>
        /// <param name="serialNumber">filter the response for the wallbox specified</param>
        /// <returns>List of update information</returns>        
        Task<IEnumerable<DevicesUpdatesDto>> GetDevicesUpdates(string serialNumber = null);

        /// <summary>
        /// Returns wheter there is any version for the wallbox or not
        /// Gets the wallbox in the local database and asks the repository if there is a FW for it
        /// </summary>
        /// <param name="serialNumber">wallbox serial</param>
        /// <returns>true if there is a update in the ota adresses or SD</returns>        
        Task<bool> ThereIsWallboxUpdate(string serialNumber);

        /// <summary>
        /// Returns if the wallbox has been already downloaded or not
        /// </summary>
        /// <param name="serialNumber">serial number of the current wallbox</param>
        /// <returns>true if the wallbox has been already downloaded</returns>
        Task<bool> WallboxHasUpdateDownloaded(string deviceProfileId, string serialNumber, string espVersion, string stmVersion);

        /// <summary>
        /// Gets the default ota for a wallbox
        /// It usually returns the ota if it is available otherwise it returns the default SAFETY fw
        /// using the SAFETY ota as the IotaDetail
        /// </summary>
        /// <param name="serialNumber">the serial number of the wallbox used to retrieve the default ota</param>
        /// <param name="isAutoupdateMode">Whether the autoupdate mode is on</param>
        /// <returns>task with the default ota</returns>
        Task<Ota> GetDefaultOtaAsync(string serialNumber, bool isAutoupdateMode);

        /// <summary>
        /// Get the default ota assigned to a Wallbox
        /// it will search the current default ota detail assigned to the wallbox into the app db
        /// </summary>
        /// <param name="serialNumber">serial number of the wallbox</param>
        Task<Ota> GetEvseAssignedOtaDefaultOtaDetail(string serialNumber);

        /// <summary>
        /// Get the ota detail related to a cpo and device profile
        /// it will search the current ota in the app db with an incrrease equal to 0 and true default version
        /// </summary>
        /// <param name="cpoName">Name of the Cpo.</param>
        /// <param name="deviceProfileName">Name of the device profile.</param>
        Task<Ota> GetCpoOtaDetail(string cpoName, string deviceProfileName);

        /// <summary>
        /// Returns the current version of firmwares downloaded for the wallbox or the one assigned in the assign Ota if it exists
        /// the results is returned from the OTA files stored on the SD card or from the OTA files stored in the local database
        /// </summary>
        /// <param name="serialNumber">Serial number of the wallbox</param>
        /// <param name="deviceProfileId">The Device profile of the wallbox</param>
        /// <param name="actualEspVersion">The current ESP version of the wallbox</param>
        /// <param name="actualStmVersion">The current STM version of the wallbox</param>
        /// <returns>Firmware version</returns>
        Task<string> GetUpdateableWallboxDownloadedFirmwareVersion(string deviceProfileId, string serialNumber, string actualEspVersion, string actualStmVersion);

        /// <summary>
        /// Returns the current version of softwares downloaded for the wallbox or the one assigned in the assign Ota if it exists
        /// the results is returned from the OTA files stored on the SD card or from the OTA files stored in the local database
        /// </summary>
        /// <param name="serialNumber">Serial number of the wallbox</param>
        /// <param name="deviceProfileId">The Device profile of the wallbox</param>
        /// <param name="actualEspVersion">The current ESP version of the wallbox</param>
        /// <param name="actualStmVersion">The current STM version of the wallbox</param>
        /// <returns>Firmware version</returns>
        Task<string> GetUpdateableWallboxDownloadedSoftwareVersion(string deviceProfileId, string serialNumber, string actualEspVersion, string actualStmVersion);

        /// <summary>
        /// Assign local ota default to the wallbox if it exists
        /// </summary>
        /// <param name="serialNumber">wallbox serial to which assign firmwares</param>
        Task<ResultAssignFwResponse> AssignLocalOtaToWb(string serialNumber);

        /// <summary>
        /// Assign to the wallbox specified the firmware obtained but only when it exists
        /// </summary>
        /// <param name="serialNumber">wallbox serial to which assign firmwares</param>
        /// <param name="esp">esp version of wallbox</param>
        /// <param name="stm">stm version of wallbox</param>
        Task<ResultAssignFwResponse> AssignOtaToWbIfAvailable(string serialNumber, string esp, string stm);

        /// <summary>
        /// Update local and remote if it is needed the ota default
        /// call this after get the default ota from the remote backend
        /// </summary>
        /// <param name="serialNumber">Serial number of the wallbox</param>
        /// <returns>a <see cref="ResultAssignFwResponse"/> as a result</returns>
        Task<ResultAssignFwResponse> AutoAssignOtaToWb(string serialNumber);

    }
}
