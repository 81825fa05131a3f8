/*
 * Manages wallboxes for the signed-in user across the local repositories and the remote evse and
 * user APIs. The current user is resolved on each call, first from the identity id in secure
 * storage and then from the local user table. User-wallbox relations carry the per-user Favorite
 * and Deleted flags. Updates write the local wallbox and an attribute record first, then push to
 * the server when connected, deleting the attribute once the push succeeds. While disconnected,
 * firmware versions are queued in a separate to-upload repository. Changes are announced through
 * three name-keyed events on one shared event manager, each carrying a serial number.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Extensions;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Utils;
using Force.Crc32;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services;

public class WallboxService : IWallboxService
{
    private readonly ILogger<WallboxService> _logger;
    private readonly IConnectionService _connectionService;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IUserRepository _userRepository;
    private readonly IUserWallboxRepository _userWallboxRepository;
    private readonly IAttributeRepository _attributeRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Queue of wallbox edits made offline; both wallbox update methods delete every row for a
    /// serial number once their update completes.
    /// </summary>
    private readonly IWallboxToUploadRepository _wallboxToUploadRepository;
    /// <summary>
    /// Firmware versions recorded while disconnected, kept at one row per serial number by
    /// InsertLocalWallboxFirmwareToUpload.
    /// </summary>
    private readonly IWallboxFirmwareToUploadRepository _wallboxFirmwareToUploadRepository;
    private readonly IUpdateableFirmwaresRepository _updateableFirmwaresRepository;
    private readonly IUserApiResource _userApiResource;
    private readonly IEvseApiResource _evseApiResource;
    private readonly ISecureStorageHelper _secureStorageHelper;
    /// <summary>
    /// Shared by all three events; handlers are registered and raised under the event's nameof
    /// string, so the names passed to AddEventHandler and RaiseEvent must match.
    /// </summary>
    private readonly IWeakEventManager<StringEventArgs> _weakEventManager;

    public WallboxService(ILogger<WallboxService> logger, IConnectionService connectionService,
        IWallboxRepository wallboxRepository, IAttributeRepository attributeRepository,
        IUserWallboxRepository userWallboxRepository,
        IMapper mapper, IUserRepository userRepository, IWallboxToUploadRepository wallboxToUploadRepository,
        IWallboxFirmwareToUploadRepository wallboxFirmwareToUploadRepository,
        IUpdateableFirmwaresRepository updateableFirmwaresRepository, 
        IUserApiResource userApiResource,
        ISecureStorageHelper secureStorageHelper, IWeakEventManager<StringEventArgs> weakEventManager, IEvseApiResource evseApiResource)
    {
        this._logger = logger;
        _connectionService = connectionService;
        this._wallboxRepository = wallboxRepository;
        this._attributeRepository = attributeRepository;
        this._userWallboxRepository = userWallboxRepository;
        this._userRepository = userRepository;
        this._mapper = mapper;
        this._wallboxToUploadRepository = wallboxToUploadRepository;
        this._wallboxFirmwareToUploadRepository = wallboxFirmwareToUploadRepository;
        this._updateableFirmwaresRepository = updateableFirmwaresRepository;
        _userApiResource = userApiResource;
        this._secureStorageHelper = secureStorageHelper;
        _weakEventManager = weakEventManager;
        _evseApiResource = evseApiResource;
    }
    
    /// <summary>
    /// Raised with the serial number through TriggerWallboxUpdated at the end of each update method
    /// that completes.
    /// </summary>
    public  event EventHandler<StringEventArgs> WallboxUpdated
    {
        add => this._weakEventManager.AddEventHandler(value, nameof (WallboxUpdated));
        remove => this._weakEventManager.RemoveEventHandler(value, nameof (WallboxUpdated));
    }
    
    /// <summary>
    /// Raised by LocalDeleteAsync only after the wallbox row has been removed.
    /// </summary>
    public  event EventHandler<StringEventArgs> LocalWallboxDeleted
    {
        add => this._weakEventManager.AddEventHandler(value, nameof (LocalWallboxDeleted));
        remove => this._weakEventManager.RemoveEventHandler(value, nameof (LocalWallboxDeleted));
    }
    
    /// <summary>
    /// Raised by SetLocalWallboxAsFavoriteAsync only when both the local user and the wallbox were
    /// found and the relation was saved.
    /// </summary>
    public  event EventHandler<StringEventArgs> WallboxFavoriteChanged
    {
        add => this._weakEventManager.AddEventHandler(value, nameof (WallboxFavoriteChanged));
        remove => this._weakEventManager.RemoveEventHandler(value, nameof (WallboxFavoriteChanged));
    }

    public void TriggerWallboxUpdated(string serialNumber)
    {
        this._weakEventManager.RaiseEvent(this, new StringEventArgs(serialNumber), nameof (WallboxUpdated));
    }

    [Obsolete("Use evse LocalUpdateLastConnectedAsync instead")]
    public async Task LocalUpdateLastConnectedAsync(String serialNumber)
    {
        // The result is used without a null check, so the serial number must already be stored
        // locally.
        var localWallbox = await _wallboxRepository.GetFromSerialNumberAsync(serialNumber);
        // The update methods copy ConnectionDate from the stored row, so later DTO updates keep
        // this timestamp.
        localWallbox.ConnectionDate = DateTime.UtcNow;
        await this._wallboxRepository.UpdateAsync(localWallbox);
    }
    
    public async Task CheckIfExistsAndInsertRelationOnTbAsync(IWallboxDto wallboxDto, string userEmail)
    {
        try
        {
            wallboxDto.DisableAutomaticUpdateIfOcppEnabled();
            var socketTokens = await _userApiResource.LinkDevice(userEmail,
                new LinkDeviceToUserRequestContract(wallboxDto.SerialNumber));
            // Replaces ThingsBoardTokens with one SocketTokenDto per token returned by the link
            // call; the Select is lazy and is evaluated each time the property is enumerated.
            wallboxDto.ThingsBoardTokens = socketTokens.Select(x => new SocketTokenDto(x.Token, x.SerialNumber));
        }
        catch (common.Exceptions.NotFoundException)
        {
            // Only NotFoundException from the link call becomes a message naming the user; any
            // other exception passes through unchanged.
            throw new Exception($"User {userEmail} was not found.");
        }
    }

    public async Task DeleteAsync(String networkUid, String userEmail, String serialNumber)
    {
        // Checked first, so nothing on the server or locally is touched while offline.
        if (_connectionService.IsDisconnected())
        {
            throw new common.Exceptions.ConnectivityException();
        }
        
        try
        {
            // The server relation is removed before the local row, so a failed server call leaves
            // the local wallbox in place.
            await this._evseApiResource.RemoveUserEvseRelation(networkUid, userEmail, serialNumber);
            await this.LocalDeleteAsync(serialNumber);
        }
        catch (Exception e)
        {
            // On any failure, from the server or from the local delete, the current user's
            // relation is only flagged Deleted before the exception goes back to the caller.
            await this.LocalLogicalDeleteAsync(serialNumber);
            throw e;
        }
        
        
    }
    
    public async Task<bool> CheckIfExistsInLocalAsync(string serialNumber)
    {
        // A missing wallbox row gives false before any user lookup.
        var wb = await _wallboxRepository.GetFromSerialNumberAsync(serialNumber);
        if (wb == null)
        {
            return false;
        }
        var userId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
        var user = await _userRepository.GetUserByIdentityIdAsync(userId);
        // Existence means the current user has a relation row to this wallbox, not merely that the
        // wallbox row is stored.
        var relation = await _userWallboxRepository.GetRelationAsync((int)user.Id, (int)wb.Id);
        
        var exists = relation != null;

        return exists;
    }
    
    [Obsolete("Use LocalInsertEvseAndRelationAsync instead")]
    public async Task<EvseServiceState> LocalInsertWallboxAndRelationAsync(IWallboxDto wallboxDto)
    {
        // Resolves the signed-in user from the identity id in secure storage, then delegates to
        // the overload below.
        var userId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
        var localUser = await _userRepository.GetUserByIdentityIdAsync(userId);
        
        return await LocalInsertWallboxAndRelationAsync(wallboxDto, localUser);
    }

    [Obsolete("Use LocalInsertEvseAndRelationAsync instead")]
    private async Task<EvseServiceState> LocalInsertWallboxAndRelationAsync(IWallboxDto wallboxDto,
        User localUser)
    {
        // Reuses the stored row for this serial number if there is one; otherwise inserts the
        // mapped DTO and takes the int returned by InsertAsync as its id.
        var localWallbox = await _wallboxRepository.GetFromSerialNumberAsync(wallboxDto.SerialNumber);

        int localWallboxId;
        if (localWallbox == null)
        {
            localWallboxId = await LocalSaveWallboxAsync(wallboxDto);
        }
        else
        {
            localWallboxId = (int)localWallbox.Id;
        }

        var localRelation = await LocalGetRelationAsync((int)localUser.Id, localWallboxId);

        // An existing relation yields Exists without writing anything; only a missing relation is
        // inserted, starting as non-favourite.
        if (localRelation != null) return EvseServiceState.Exists;
        
        await LocalSaveRelationAsync(localUser.Id.Value, localWallboxId);

        return EvseServiceState.Inserted;

    }

    public async Task<bool> IsFavoriteLocalWallboxAsync(string serialNumber)
    {
        var localWallbox = await LocalGetWallboxBySerialNumberAsync(serialNumber);
        // Without a stored row or id there can be no relation, so the answer is false.
        if (localWallbox == null || !localWallbox.Id.HasValue)
        {
            return false;
        }

        var userId = await this._secureStorageHelper.GetCurrentUserIdentityIdAsync();
        var user = await this._userRepository.GetUserByIdentityIdAsync(userId);
        // Among the user's non-deleted relations, SingleOrDefault throws if more than one matches
        // this wallbox; no match gives null, which GetValueOrDefault turns into false.
        var isFavorite = (await _userWallboxRepository
            .GetRelationFromAsync(user.Id.Value))
            .Where(wb => !wb.Deleted)
            .SingleOrDefault(x => x.WallboxId == localWallbox.Id.Value)
            ?.Favorite;
        
        return isFavorite.GetValueOrDefault();
        

    }
    
    public async Task SetLocalWallboxAsFavoriteAsync(string serialNumber, bool isFavorite)
    {
        var localWallbox = await LocalGetWallboxBySerialNumberAsync(serialNumber);

        var userId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();

        var localUser = await _userRepository.GetUserByIdentityIdAsync(userId);

        // When either lookup returns null, the call does nothing and raises no event.
        if (localUser != null && localWallbox != null)
        {
            var userWallbox = await LocalGetRelationAsync(
                localUser.Id.Value, localWallbox.Id.Value);

            // The relation is used directly, so the user must already be linked to this wallbox.
            userWallbox.Favorite = isFavorite;
            
            await LocalUpdateRelationAsync(userWallbox);
            
            this._weakEventManager.RaiseEvent(this, new StringEventArgs(serialNumber), nameof (WallboxFavoriteChanged));
        }
    }

    public async Task<string[]> GetFavouritesSerialNumbers()
    {
        var userId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
        var userLocal = await this._userRepository.GetUserByIdentityIdAsync(userId);
        var userWallboxes = await this._userWallboxRepository.GetRelationFromAsync(userLocal.Id.Value);
        
        // get the wallboxes favorites ids
        var wallboxIds = userWallboxes
            .Where(wb => !wb.Deleted && wb.Favorite)
            .Select(x => x.WallboxId);

        // There are two early exits: no favourite relations, or no wallbox rows at all, both give
        // an empty array rather than null.
        if (!wallboxIds.SafeAny()) return Array.Empty<string>();
        
        // For favourite relations with WallboxId 3 and 7 and stored wallboxes 3, 5 and 7, the
        // result holds the serial numbers of rows 3 and 7, in repository order.
        var wallboxes = await this._wallboxRepository.GetAllAsync();
        
        if (!wallboxes.SafeAny()) return Array.Empty<string>();
        
        // get the serial number from the favorite wallboxes
        var serialNumbers = wallboxes
            .Where(x => wallboxIds.ToList().Contains(x.Id.Value))
            .ToList()
            .Select(x => x.SerialNumber)
            .ToArray();
        
        return serialNumbers;
    }
    
    public async Task<IEnumerable<WallboxToUploadDto>> GetAllLocalWallboxesToUpload()
    {
        // Each stored offline edit is mapped to a DTO lazily, as the result is enumerated.
        return (await this._wallboxToUploadRepository.GetAllAsync())
            .Select(x => this._mapper.Map<WallboxToUploadDto>(x));
    }

    public async Task InsertLocalWallboxToUpload(IWallboxDto wallboxDto)
    {
        // Mapped through WallboxToUploadDto so that Updated can be stamped with the current UTC
        // time before it becomes the stored entity.
        var wallboxToUploadDto = this._mapper.Map<WallboxToUploadDto>(wallboxDto);
        wallboxToUploadDto.Updated = DateTime.UtcNow;

        var wallboxToUpload = this._mapper.Map<WallboxToUpload>(wallboxToUploadDto);

        await this._wallboxToUploadRepository.InsertAsync(wallboxToUpload);
    }
    
    public bool IsValidPuk(string serial, string puk)
    {


        // The serial is upper-cased and trimmed before hashing, so case and surrounding spaces in
        // it do not matter; the PUK is only trimmed.
        serial = serial.ToUpper().Trim();
        puk = puk.Trim();

        // CRC-32 of the serial's ASCII bytes, written in decimal; Encoding.ASCII turns any
        // non-ASCII character into a question mark before hashing.
        var crcValue = Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(serial));
        var crc32Str = crcValue.ToString();

        // Left-pads with zeros to 10 digits, the length of the largest uint value, 4294967295.
        while (crc32Str.Length < 10)
        {
            crc32Str = "0" + crc32Str;
        }

        // Accepts the 10-digit form or the same form with one more leading zero; for a CRC of
        // 12345 the valid PUKs are 0000012345 and 00000012345.
        return crc32Str == puk || "0" + crc32Str == puk;
    }

    public async Task UpdateWallboxAsync(IWallboxDto wallboxDto)
    {
        // The whole row is rebuilt from the DTO; only Id and ConnectionDate, plus OcppServer
        // outside OCPP mode, are carried over from the stored row.
        var wallbox = this._mapper.Map<Wallbox>(wallboxDto);
        var localWallbox = await this._wallboxRepository.GetFromSerialNumberAsync(wallbox.SerialNumber)
                           ?? throw new Exception("Wallbox not found in local DB");
        wallbox.Id = localWallbox.Id;
        wallbox.Updated = DateTime.UtcNow;
        wallbox.ConnectionDate = localWallbox.ConnectionDate;

        // Outside OCPP mode the stored OcppServer is kept instead of whatever the DTO maps to.
        if (!wallboxDto.WallboxAttribute.IsOcppMode)
        {
            wallbox.OcppServer = localWallbox.OcppServer;
        }
            
        await this._wallboxRepository.UpdateAsync(wallbox);

        // The attribute is looked up by entity type and local id; an existing record is
        // overwritten in place rather than a second one being added.
        var attribute = wallbox.GetAttribute(localWallbox.Id.Value, string.Empty);
        var localAttribute = await this._attributeRepository
            .GetByLocalId(attribute.EntityType, attribute.LocalEntityId);

        if (localAttribute == null)
        {
            await this._attributeRepository.InsertAsync(attribute);
        }
        else
        {
            localAttribute.Attributes = attribute.Attributes;
            localAttribute.EntityId = attribute.EntityId;
                
            await this._attributeRepository.UpdateAsync(localAttribute);
        }
        
        // When offline the attribute stays in the local store and the method goes straight on to
        // clear the to-upload rows.
        if (!_connectionService.IsDisconnected())
        {
            //update wallbox
            try
            {
                await this._evseApiResource.UpdateEvseAttributes(wallbox.SerialNumber, this._mapper.Map<UpdateEvseRequestContract>(wallbox));
                /* once the server has been updated with no problem
                    the pending attribute is removed from the local database */
            
                await this._attributeRepository.DeleteAsync(attribute);
            }
            catch (Exception e)
            {
                // Logged and rethrown, so after a server failure the attribute and the to-upload
                // rows stay stored and no WallboxUpdated event is raised.
                _logger.LogError("{@Method} {@Exception}", "UpdateWallboxAsync", e);
                throw;
            }
        }
        
        // Reached online after a successful push, or offline right after the local write; either
        // way the queued offline edits for this serial number are dropped.
        await this._wallboxToUploadRepository.DeleteAllLocalRecordsBySerialNumber(wallboxDto.SerialNumber);
        this.TriggerWallboxUpdated(wallboxDto.SerialNumber);
    }

    [Obsolete("Use UpdateRemoteEvseAsync instead")]
    public async Task UpdateRemoteWallboxAsync(IWallboxDto wallboxDto)
    {
        // Unlike UpdateWallboxAsync, this needs a connection and throws before any local write.
        if (this._connectionService.IsDisconnected())
        {
            throw new common.Exceptions.ConnectivityException();
        }
        
        wallboxDto.DisableAutomaticUpdateIfOcppEnabled();
        var wallbox = this._mapper.Map<Wallbox>(wallboxDto);
        var localWallbox = await this._wallboxRepository.GetFromSerialNumberAsync(wallbox.SerialNumber)
                           ?? throw new Exception("Wallbox not found in local DB");;
        wallbox.Id = localWallbox.Id;
        wallbox.Updated = DateTime.UtcNow;
        wallbox.ConnectionDate = localWallbox.ConnectionDate;
        
        if (!wallboxDto.WallboxAttribute.IsOcppMode)
        {
            wallbox.OcppServer = localWallbox.OcppServer;
        }
        
        await this._wallboxRepository.UpdateAsync(wallbox);
        
        //update wallbox attribute
        var attribute = wallbox.GetAttribute(localWallbox.Id.Value, string.Empty);
        // Same upsert as in UpdateWallboxAsync: overwrite the stored attribute for this wallbox or
        // insert a new one.
        var localAttribute = await this._attributeRepository.GetByLocalId(attribute.EntityType, attribute.LocalEntityId);

        if (localAttribute == null)
        {
            await this._attributeRepository.InsertAsync(attribute);
        }
        else
        {
            localAttribute.Attributes = attribute.Attributes;
            localAttribute.EntityId = attribute.EntityId;
                
            await this._attributeRepository.UpdateAsync(localAttribute);
        }
        
        //update wallbox
        await this._evseApiResource.UpdateEvseAttributes(wallbox.SerialNumber, this._mapper.Map<UpdateEvseRequestContract>(wallbox));
        /* once the server has been updated with no problem
            the pending attribute is removed from the local database */
        await this._attributeRepository.DeleteAsync(attribute);
        // A failing server call above skips this cleanup and the event, leaving the local row and
        // attribute already updated.
        await this._wallboxToUploadRepository.DeleteAllLocalRecordsBySerialNumber(wallboxDto.SerialNumber);
        this.TriggerWallboxUpdated(wallboxDto.SerialNumber);
    }

    public async Task RenameWallboxAsync(IWallboxDto wallboxDto)
    {
        // Renaming goes through the full remote update, so it needs a connection and sends every
        // mapped field, not only the name.
        await this.UpdateRemoteWallboxAsync(wallboxDto);
    }

    public async Task UpdateEvseFirmwareVersionAsync(IWallboxDto dto, string stmVersion, string espVersion)
    {
        dto.DisableAutomaticUpdateIfOcppEnabled();
        var localWallbox = await this._wallboxRepository
            .GetFromSerialNumberAsync(dto.SerialNumber);
        
        // An unknown serial number is ignored: nothing is written, queued or raised.
        if (localWallbox == null)
        {
            return;
        }
        
        localWallbox.StmVersion = stmVersion;
        localWallbox.ESP32 = espVersion;
        localWallbox.Updated = DateTime.UtcNow;

        await this._wallboxRepository.UpdateAsync(localWallbox);
        // Built after the new versions are set on the row, and used only on the offline path.
        var attribute = localWallbox.GetAttribute(localWallbox.Id.Value, string.Empty);

        if(!_connectionService.IsDisconnected())
        {
            // The request is mapped from the DTO, so its version fields are overwritten with the
            // arguments before sending.
            var evse = _mapper.Map<UpdateEvseRequestContract>(dto);
            evse.StmVersion = stmVersion;
            evse.ESP32 = espVersion;
            await _evseApiResource.UpdateEvseAttributes(localWallbox.SerialNumber, evse);
        }
        else
        {
            
            // Offline, the versions are queued for upload and the DEVICE attribute for this
            // wallbox is upserted, reusing the existing record's Id when there is one.
            await InsertLocalWallboxFirmwareToUpload(dto.SerialNumber, espVersion, stmVersion);

            var existingAttribute = await this._attributeRepository
                .GetByLocalId("DEVICE", localWallbox.Id.Value);

            if (existingAttribute == null)
            {
                await this._attributeRepository.InsertAsync(attribute);
            }
            else
            {
                attribute.Id = existingAttribute.Id;
                await this._attributeRepository.UpdateAsync(attribute);
            }
        }
        // Runs on both paths: the updateable-firmware record for this serial number, if any, is
        // deleted once the versions are recorded.
        var localFirmwareToUpdate = await this._updateableFirmwaresRepository
            .GetBySerial(dto.SerialNumber);

        if (localFirmwareToUpdate != null)
        {
            await this._updateableFirmwaresRepository.DeleteAsync(localFirmwareToUpdate);
        }
        
        this.TriggerWallboxUpdated(dto.SerialNumber);
    }

    [Obsolete("Use InsertLocalEvseFirmwareToUpload instead")]
    public async Task InsertLocalWallboxFirmwareToUpload(string serialNumber, string esp, string stm)
    {
        // Upsert keyed by serial number: a later call overwrites the versions and timestamp of the
        // queued row rather than adding a second row.
        var existingOfflineModel = await this._wallboxFirmwareToUploadRepository.GetBySerialNumber(serialNumber);
        
        if (existingOfflineModel == null)
        {
            var wallboxFirmwareToUpload = new WallboxFirmwareToUpload
            {
                SerialNumber = serialNumber, EspVersion = esp, StmVersion = stm, Updated = DateTime.UtcNow
            };
            
            await this._wallboxFirmwareToUploadRepository.InsertAsync(wallboxFirmwareToUpload);
            
            return;
        }
        
        var updatedOfflineModel = existingOfflineModel;
        updatedOfflineModel.Updated = DateTime.UtcNow;
        updatedOfflineModel.EspVersion = esp;
        updatedOfflineModel.StmVersion = stm;
        await this._wallboxFirmwareToUploadRepository.UpdateAsync(updatedOfflineModel);
    }
    
    private async Task<Wallbox> LocalGetWallboxBySerialNumberAsync(string serialNumber)
    {
        return await _wallboxRepository.GetFromSerialNumberAsync(serialNumber);
    }

    private async Task<int> LocalSaveWallboxAsync(IWallboxDto wallboxDto)
    {
        var newWallbox = this._mapper.Map<Wallbox>(wallboxDto);
        // Returns the int result of InsertAsync, which LocalInsertWallboxAndRelationAsync uses as
        // the new wallbox's id.
        return await _wallboxRepository.InsertAsync(newWallbox);
    }

    private async Task LocalSaveRelationAsync(int localUserId, int localWallboxId)
    {
        // New relations start as non-favourite, stamped with the current UTC time.
        var relation = new UserWallbox
        {
            UserId = localUserId,
            WallboxId = localWallboxId,
            Updated = DateTime.UtcNow,
            Favorite = false
        };
        
        await _userWallboxRepository.InsertAsync(relation);
    }
    
    private async Task<UserWallbox> LocalGetRelationAsync(int localUserId, int localWallboxId)
    {
        return await _userWallboxRepository.GetRelationAsync(localUserId, localWallboxId);
    }
    
    private async Task LocalUpdateRelationAsync(UserWallbox userWallbox)
    {
        await _userWallboxRepository.UpdateAsync(userWallbox);
    }

    public async Task LocalDeleteAsync(String wbSerialNumber)
    {
        var wallbox = await _wallboxRepository.GetFromSerialNumberAsync(wbSerialNumber);
        // A missing row makes this a no-op with no event.
        if (wallbox == null)
        {
            return;
        }
        
        // Removes the wallbox row itself, unlike LocalLogicalDeleteAsync, which only flags the
        // user's relation.
        await _wallboxRepository.DeleteAsync(wallbox);
        this._weakEventManager.RaiseEvent(this, new StringEventArgs(wallbox.SerialNumber), nameof (LocalWallboxDeleted));
    }

    private async Task LocalLogicalDeleteAsync(String wbSerialNumber, String userId)
    {
        var wallbox = await _wallboxRepository.GetFromSerialNumberAsync(wbSerialNumber);
        var localUser = await _userRepository.GetUserByIdentityIdAsync(userId);
        // Both lookups are used without null checks, so the wallbox and the user must exist
        // locally.
        var localUserWallbox = await _userWallboxRepository.GetRelationAsync((int)localUser.Id, (int)wallbox.Id);
        if (localUserWallbox != null)
        {
            // Flagging keeps the row; IsFavoriteLocalWallboxAsync and GetFavouritesSerialNumbers
            // skip relations with Deleted set.
            localUserWallbox.Deleted = true;
            localUserWallbox.Updated = DateTime.UtcNow;
            await _userWallboxRepository.UpdateAsync(localUserWallbox);
        }
    }
    
    private async Task LocalLogicalDeleteAsync(String wbSerialNumber)
    {
        // Resolves the signed-in user's identity id, because DeleteAsync's failure path has no
        // user id of its own.
        var userId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
        await LocalLogicalDeleteAsync(wbSerialNumber, userId);
    }
}
