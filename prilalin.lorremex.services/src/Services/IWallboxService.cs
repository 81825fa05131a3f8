using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.services.CustomEventArgs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for wallboxes in the local db, with upload queues, favorites and change events.
    /// </summary>
    public interface IWallboxService
    {
        /// <summary>
        /// Each event carries the serial number of the wallbox.
        /// </summary>
        event EventHandler<StringEventArgs> WallboxUpdated;
        event EventHandler<StringEventArgs> LocalWallboxDeleted;
        event EventHandler<StringEventArgs> WallboxFavoriteChanged;

        /// <summary>
        /// Get the favourite wallboxes serial numbers
        /// </summary>
        /// <returns>The array of Wallboxes serial numbers</returns>
        Task<string[]> GetFavouritesSerialNumbers();

        /// <summary>
        /// Lists the wallbox changes waiting to be uploaded.
        /// </summary>
        Task<IEnumerable<WallboxToUploadDto>> GetAllLocalWallboxesToUpload();

        /// <summary>
        /// Stores a wallbox change locally so it can be uploaded later.
        /// </summary>
        Task InsertLocalWallboxToUpload(IWallboxDto wallboxDto);

        /// <summary>
        /// Stores the firmware versions of a wallbox locally so they can be uploaded later.
        /// </summary>
        Task InsertLocalWallboxFirmwareToUpload(string serialNumber, string esp, string stm);

        /// <summary>
        /// Synchronous check of a PUK for a given serial number.
        /// </summary>
        bool IsValidPuk(string serial, string puk);

        /// <summary>
        /// Insert a wallbox in local. 
        /// This method takes care to insert the wallbox and its relation with the network, if it exists
        /// </summary>
        /// <param name="wallboxDto">The wallbox to insert</param>
        Task<EvseServiceState> LocalInsertWallboxAndRelationAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Deletes the wallbox given by serial
        /// </summary>
        /// <param name="wbSerialNumber"> the serial number of the wallbox to be deleted</param>
        Task DeleteAsync(string networkUid, string userEmail, string wbSerialNumber);

        /// <summary>
        /// Check if the wallbox exists in the local db
        /// </summary>
        /// <param name="serialNumber">the serial number of the wallbox</param>
        /// <returns>returns true or false</returns>
        Task<bool> CheckIfExistsInLocalAsync(string serialNumber);

        /// <summary>
        /// update wallbox firmware version (esp and stm) from scan or after firmware update
        /// </summary>
        /// <param name="dto">wallbox dto</param>
        /// <param name="stmVersion">stm version to be updated</param>
        /// <param name="espVersion">esp version to be updated; if it is empty or null the esp version won't be updated</param>
        [Obsolete("Use UpdateEvseFirmwareVersionAsync instead")]
        Task UpdateEvseFirmwareVersionAsync(IWallboxDto dto, string stmVersion, string espVersion);

        /// <summary>
        /// Update the wallbox properties in local db 
        /// Remote (is called after the local method) in background
        /// Refresh the local data asynchronously after update
        /// </summary>
        /// <param name="wallboxDto">wallbox validated</param>
        /// <exception cref="Exception">
        /// with <see cref="ErrorType"/> if any error.
        /// </exception>
        Task UpdateWallboxAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Update the wallbox properties in the remote server
        /// </summary>
        Task UpdateRemoteWallboxAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Raises WallboxUpdated with the given serial number.
        /// </summary>
        void TriggerWallboxUpdated(string serialNumber);

        /// <summary>
        /// this method update the name of the wallbox in remote and when finish the update in local too
        /// </summary>
        /// <param name="wallboxDto">wallboxDto to rename</param>
        Task RenameWallboxAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Update the last connected date of a wallbox in local db
        /// </summary>
        /// <param name="wallboxSerialNumber">The serial number of the wallbox</param>
        Task LocalUpdateLastConnectedAsync(string wallboxSerialNumber);

        /// <summary>
        /// Check if it is a favourite wallbox (local)
        /// </summary>
        /// <param name="serialNumber">the serial number of the wallbox</param>
        /// <returns>a boolean value indicating if it is a favourite wallbox or not</returns>
        /// <exception cref="ApplicationLayerException">with <see cref="ApplicationErrorType.WallboxNotFound"/> if the wallbox has not been found</exception>
        Task<bool> IsFavoriteLocalWallboxAsync(string serialNumber);

        /// <summary>
        /// Change property of Favorite of a wallbox
        /// </summary>
        /// <param name="serialNumber">the serial number of the wallbox</param>
        /// <param name="isFavorite">is a value indicating if the wallbox will be (un)marked as Favourite</param>
        /// <exception cref="ApplicationLayerException">with <see cref="ApplicationErrorType.WallboxNotFound"/> if the wallbox has not been found</exception>
        Task SetLocalWallboxAsFavoriteAsync(string serialNumber, bool isFavorite);

        /// <summary>
        /// The wallbox relation is inserted for the user with this email.
        /// </summary>
        Task CheckIfExistsAndInsertRelationOnTbAsync(IWallboxDto wallboxDto, string userEmail);
        /// <summary>
        /// Deletes the wallbox locally only, with no remote call.
        /// </summary>
        Task LocalDeleteAsync(string wbSerialNumber);
    }

    /// <summary>
    /// results for the AssignFwResponse method
    /// </summary>
    public enum ResultAssignFwResponse
    {
        /// <summary>
        /// Ok AssignFwReponse
        /// </summary>
        Ok,

        /// <summary>
        /// wallbox os not found
        /// </summary>
        WbNotFound,

        /// <summary>
        /// ota to assign not found
        /// </summary>
        FwNotFound,

        /// <summary>
        /// a generic error
        /// </summary>
        GenericError,

        /// <summary>
        /// Device Profile not supported
        /// </summary>
        DeviceProfileNotSupported
    }
}
