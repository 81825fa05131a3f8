using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.CustomEventArgs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for reading, caching and updating chargers by serial number, locally and on the
    /// remote backend, and for raising change events to listeners.
    /// </summary>
    public interface IEvseService
    {
        /// <summary>
        /// Answers whether the charger is active remotely for the given serial number, as a yes or
        /// no result.
        /// </summary>
        Task<bool> CheckIfEvseIsRemotelyActive(string serialNumber);

        /// <summary>
        /// Returns the socket tokens known for the charger with this serial number.
        /// </summary>
        Task<IEnumerable<SocketTokenDto>> GetEvseTokens(string serialNumber);

        /// <summary>
        /// first cache, then remote call. If useCacheWhenOffline is specified, the remote call is skipped.
        /// </summary>
        Task<IWallboxDto> GetEvseBySerialNumberAsync(string serialNumber, bool useCacheWhenOffline = true);

        /// <summary>
        /// Provisions a charger and reports the outcome as an EvseServiceState rather than a plain
        /// flag.
        /// </summary>
        Task<EvseServiceState> ProvisionEvseAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Pushes the charger data to the remote backend.
        /// </summary>
        Task UpdateRemoteEvseAsync(IWallboxDto wallboxDto);

        /// <summary>
        /// Update the last connected date of a wallbox in local db
        /// </summary>
        /// <param name="serialNumber">The serial number of the wallbox</param>
        Task LocalUpdateLastConnectedAsync(string serialNumber);

        /// <summary>
        /// update wallbox firmware version (esp and stm) from scan or after firmware update
        /// </summary>
        /// <param name="dto">wallbox dto</param>
        /// <param name="stmVersion">stm version to be updated</param>
        /// <param name="espVersion">esp version to be updated; if it is empty or null the esp version won't be updated</param>
        Task UpdateEvseFirmwareVersionAsync(IWallboxDto dto, string stmVersion, string espVersion);

        /// <summary>
        /// Delete the cpo of a wallbox in local db
        /// </summary>
        /// <param name="serialNumber">The serial number of the wallbox</param>
        Task DeleteEvseCpo(string serialNumber);

        /// <summary>
        /// Get the cpo of a wallboxDto
        /// </summary>
        /// <param name="serialNumber">the serial number of the wallbox</param>
        /// <returns>
        /// The cpo of the wallbox if exists. If not exists will be returned null.
        /// </returns>
        Task<CpoDto> GetEvseCpo(string serialNumber);

        /// <summary>
        /// Update the attributes of the wallbox in local db
        /// </summary>
        /// <param name="connectivityTypeForScenario">The connectivity between cloud and wallbox for this scenario</param>
        Task UpdateEvseAttributesAsync(string serialNumber, ConnectivityTypeForScenario connectivityTypeForScenario);

        /// <summary>
        /// Update the attributes of the wallbox in local db
        /// </summary>
        Task UpdateEvseAttributesAsync(string serialNumber, PatchEvseOcppDto dto);

        /// <summary>
        /// Insert a wallbox in local. 
        /// This method takes care to insert the wallbox and its relation with the network, if it exists
        /// </summary>
        /// <param name="evse">The wallbox to insert</param>
        Task<EvseServiceState> LocalInsertEvseAndRelationAsync(IEvse evse);

        /// <summary>
        /// Trigger the EvseUpdated event
        /// </summary>
        void TriggerEvseUpdated(string serialNumber);

        /// <summary>
        /// Raised with the serial number of the charger that changed; TriggerEvseUpdated raises it
        /// on demand.
        /// </summary>
        event EventHandler<StringEventArgs> EvseUpdated;
        /// <summary>
        /// Raised with the serial number after a charger is removed from the local db.
        /// </summary>
        event EventHandler<StringEventArgs> LocalEvseDeleted;
        /// <summary>
        /// Raised with the serial number when a charger's favorite flag changes.
        /// </summary>
        event EventHandler<StringEventArgs> EvseFavoriteChanged;
    }
}
