/*
 * Manages charger (evse) records across a remote API and a local database, choosing between them
 * based on connectivity. Reads go to the API when connected and fall back to the local wallbox
 * repository when offline or when the remote call throws. Pairing and edits write the local
 * wallbox, user-wallbox relation and attribute rows first, then call the API. Firmware changes
 * made offline are queued in an upload repository instead of being sent. Most remote write paths
 * end by raising EvseUpdated through the shared weak event manager, whose handlers are keyed by
 * event name.
 */
using AutoMapper;
using prilalin.lorremex.common;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Extensions;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Resources;
using Microsoft.Extensions.Logging;
using static prilalin.lorremex.repositories.Extensions.WallboxExtension;
using Attribute = prilalin.lorremex.repositories.Models.Attribute;

namespace prilalin.lorremex.services.Services
{
    /// <summary>Servicio de Evse</summary>
    public class EvseService : IEvseService
    {
        private readonly IConnectionService _connectionService;
        private readonly IEvseApiResource _evseApiResource;
        private readonly IMapper _mapper;
        private readonly IWallboxRepository _wallboxRepository;
        /// <summary>
        /// Holds the handlers for all three events under their names; RaiseEvent must pass the same
        /// name string to reach them.
        /// </summary>
        private readonly IWeakEventManager<StringEventArgs> _weakEventManager;
        private readonly ISecureStorageHelper _secureStorageHelper;
        private readonly IUserRepository _userRepository;
        private readonly IUserWallboxRepository _userWallboxRepository;
        private readonly IAttributeRepository _attributeRepository;
        private readonly IWallboxToUploadRepository _wallboxToUploadRepository;
        private readonly IUpdateableFirmwaresRepository _updateableFirmwaresRepository;
        private readonly IWallboxFirmwareToUploadRepository _wallboxFirmwareToUploadRepository;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>Event to notify evse updated</summary>
        public event EventHandler<StringEventArgs> EvseUpdated
        {
            add => _weakEventManager.AddEventHandler(value, nameof(EvseUpdated));
            remove => _weakEventManager.RemoveEventHandler(value, nameof(EvseUpdated));
        }
        
        /// <summary>Event to notify evse deleted</summary>
        public event EventHandler<StringEventArgs> LocalEvseDeleted
        {
            add => _weakEventManager.AddEventHandler(value, nameof(LocalEvseDeleted));
            remove => _weakEventManager.RemoveEventHandler(value, nameof(LocalEvseDeleted));
        }
        
        /// <summary>Event to notify evse favorite status has changed it's state to fav or not</summary>
        public event EventHandler<StringEventArgs> EvseFavoriteChanged
        {
            add => _weakEventManager.AddEventHandler(value, nameof(EvseFavoriteChanged));
            remove => _weakEventManager.RemoveEventHandler(value, nameof(EvseFavoriteChanged));
        }

        /// <summary>Constructor</summary>
        public EvseService(ILogger<EvseService> logger, IConnectionService connectionService, IEvseApiResource evseApiResource, IMapper mapper, IWeakEventManager<StringEventArgs> weakEventManager, IWallboxRepository wallboxRepository, ISecureStorageHelper secureStorageHelper, IUserRepository userRepository, IUserWallboxRepository userWallboxRepository, IAttributeRepository attributeRepository, IWallboxToUploadRepository wallboxToUploadRepository, IUpdateableFirmwaresRepository updateableFirmwaresRepository, IWallboxFirmwareToUploadRepository wallboxFirmwareToUploadRepository)
        {
            _connectionService = connectionService;
            _evseApiResource = evseApiResource;
            _mapper = mapper;
            _weakEventManager = weakEventManager;
            _wallboxRepository = wallboxRepository;
            _secureStorageHelper = secureStorageHelper;
            _userWallboxRepository = userWallboxRepository;
            _attributeRepository = attributeRepository;
            _wallboxToUploadRepository = wallboxToUploadRepository;
            _updateableFirmwaresRepository = updateableFirmwaresRepository;
            _wallboxFirmwareToUploadRepository = wallboxFirmwareToUploadRepository;
            _logger = logger;
            _userRepository = userRepository;
        }

        /// <summary>
        /// Raises EvseUpdated with the serial number as the argument. Pairing and the remote update
        /// methods below call it as their last step.
        /// </summary>
        public void TriggerEvseUpdated(string serialNumber)
        {
            _weakEventManager.RaiseEvent(this, new StringEventArgs(serialNumber), nameof(EvseUpdated));
        }

        /// <summary>Get the list of tokens of an Evse</summary>
        public Task<IEnumerable<SocketTokenDto>> GetEvseTokens(string serialNumber)
        {
            return _evseApiResource.GetEvseTokens(serialNumber);
        }

        /// <summary>
        /// Check if the evse is remotely active.
        /// Returns <see langword="false"/> if there is no connectivity.
        /// </summary>
        public async Task<bool> CheckIfEvseIsRemotelyActive(string serialNumber)
        {
            // Any exception, including one from the connectivity check, yields false, so a failed
            // call can't be told apart from an inactive charger.
            try
            {
                if (_connectionService.IsDisconnected()) return false;
                return await _evseApiResource.IsEvseRemotelyActive(serialNumber);
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Get the evse cpo from a serial number, returns null if it doesn't have cpo.
        /// </summary>
        public async Task<CpoDto?> GetEvseCpo(string serialNumber)
        {
            try
            {
                // Only NotFoundException becomes null; any other API or mapping error propagates
                // to the caller.
                var cpo = await _evseApiResource.GetEvseCpo(serialNumber);
                return _mapper.Map<CpoDto>(cpo);
            }
            catch (NotFoundException)
            {
                // If there is no CPO, null is returned
                return null;
            }
        }

        /// <summary>
        /// Delete the evse cpo from a serial number.
        /// </summary>
        public async Task DeleteEvseCpo(string serialNumber)
        {
            await _evseApiResource.DeleteEvseCpo(serialNumber);
        }
        
        /// <summary>
        /// Retrieve wallbox from serial number
        /// </summary>
        /// <returns>Wallbox information</returns>
        public async Task<IWallboxDto> GetEvseBySerialNumberAsync(string serialNumber, bool useCacheWhenOffline = true)
        {
            
            IWallboxDto wallboxDto;
            // The local row is used up front only when both offline and allowed by the caller.
            // With useCacheWhenOffline false, the API is tried even offline, and on failure the
            // local row is used anyway.
            if (_connectionService.IsDisconnected() && useCacheWhenOffline)
            {
                var wallbox = await LocalGetEvseBySerialNumberAsync(serialNumber);
                wallboxDto = _mapper.Map<IWallboxDto>(wallbox);
            }
            else
            {
                try
                {
                    EvseContract evseContract = await _evseApiResource.GetEvseBySerial(serialNumber);
                    wallboxDto = _mapper.Map<IWallboxDto>(evseContract);
                }
                catch (Exception e)
                {
                    // Any remote failure, not only a connectivity one, falls back to the local
                    // row. The error is logged after the fallback, so if the local lookup also
                    // throws, that new exception escapes instead.
                    var wallbox = await LocalGetEvseBySerialNumberAsync(serialNumber);
                    
                    wallboxDto = _mapper.Map<IWallboxDto>(wallbox);
                    _logger.LogError("{@Method} {@Exception}", nameof(GetEvseBySerialNumberAsync), e);
                }
            }

            return wallboxDto;
                                                         
        }
        
        private async Task<Wallbox?> LocalGetEvseBySerialNumberAsync(string serialNumber)
        {
            return await _wallboxRepository.GetFromSerialNumberAsync(serialNumber);
        }

        /// <summary>
        /// Evse pairing
        /// </summary>
        /// <param name="wallboxDto"></param>
        /// <returns></returns>
        public async Task<EvseServiceState> ProvisionEvseAsync(IWallboxDto wallboxDto)
        {
            // Pairing requires connectivity, and nothing is written locally when offline.
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }
            // result is never reassigned, so any path past the Exists check returns Inserted, even
            // when remote registration fails.
            var result = EvseServiceState.Inserted;
            // Local rows are written before the API call. If the user is already paired, the
            // method stops here, with no registration call and no event. For example, user 3
            // already linked to wallbox 7 returns Exists.
            var state = await LocalInsertEvseAndRelationAsync(wallboxDto);
            if (state == EvseServiceState.Exists)
            {
                return EvseServiceState.Exists;
            }

            try
            {
                 // Runs before the request is built, so the CanBeAutomaticallyUpdate value sent to
                 // the API reflects any change this call makes.
                 WallboxExtension.DisableAutomaticUpdateIfOcppEnabled(wallboxDto);
                await _evseApiResource.RegisterEvse(new RegisterEvseRequestContract
                {
                    SerialNumber = wallboxDto.SerialNumber,
                    EvseName = wallboxDto.WallboxAttribute!.WallboxName,
                    CanBeAutomaticallyUpdate = wallboxDto.WallboxAttribute!.CanBeAutomaticallyUpdate
                });
            }
            catch (Exception e)
            {
                // Registration errors are logged and swallowed. The local pairing stays, and the
                // caller still gets Inserted.
                _logger.LogError("{@Method} {@Exception}", nameof(ProvisionEvseAsync), e);
            }

            TriggerEvseUpdated(wallboxDto.SerialNumber);

            return result;
        }
        
        /// <summary>
        /// Insert evse and relation into local DB
        /// </summary>
        /// <param name="wallboxDto"></param>
        /// <returns></returns>
        public async Task<EvseServiceState> LocalInsertEvseAndRelationAsync(IWallboxDto wallboxDto)
        {
            // The current user is resolved from the identity id in secure storage. The private
            // overload reads localUser.Id, so a matching local user row must exist.
            var identityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
            var localUser = await _userRepository.GetUserByIdentityIdAsync(identityId);
            return await LocalInsertEvseAndRelationAsync(wallboxDto, localUser);
        }
        
        /// <summary>
        /// Insert evse and relation into local DB
        /// </summary>
        /// <param name="evse"></param>
        /// <returns></returns>
        public async Task<EvseServiceState> LocalInsertEvseAndRelationAsync(IEvse evse)
        {
            // Same user lookup as the IWallboxDto overload, then delegates to the IEvse variant,
            // which converts the evse before inserting it.
            var identityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();
            var localUser = await _userRepository.GetUserByIdentityIdAsync(identityId);
            return await LocalInsertEvseAndRelationAsync(evse, localUser);
        }
        
        /// <summary>
        /// Find-or-insert on the wallbox by serial number, then find-or-insert on the user-wallbox
        /// relation. Example: with no row for serial S, a wallbox is inserted (say id 7); user 3
        /// has no (3,7) relation, so one is added and Inserted is returned. A second call finds
        /// both and returns Exists without writing.
        /// </summary>
        private async Task<EvseServiceState> LocalInsertEvseAndRelationAsync(IWallboxDto wallboxDto, User localUser)
        {
            var wb = await _wallboxRepository.GetFromSerialNumberAsync(wallboxDto.SerialNumber);

            int localWallboxId;
            if (wb == null)
            {
                localWallboxId = await LocalSaveEvseAsync(wallboxDto);
            }
            else
            {
                // If the stored row had no Id, .Value would throw InvalidOperationException.
                localWallboxId = wb.Id!.Value;
            }

            // Check if the user is already paired with this.
            var oldRelation = await LocalGetRelationAsync(localUser.Id!.Value, localWallboxId);
            if (oldRelation != null)
            {
                return EvseServiceState.Exists;
            }

            await LocalSaveRelationAsync(localUser.Id.Value, localWallboxId);
            return EvseServiceState.Inserted;
        }
        
        
        /// <summary>
        /// Same flow as the IWallboxDto overload; only the way the new entity is built differs.
        /// </summary>
        private async Task<EvseServiceState> LocalInsertEvseAndRelationAsync(IEvse evse, User localUser)
        {
            var wb = await _wallboxRepository.GetFromSerialNumberAsync(evse.SerialNumber);

            int localWallboxId;
            if (wb == null)
            {
                localWallboxId = await LocalSaveEvseAsync(evse);
            }
            else
            {
                localWallboxId = wb.Id!.Value;
            }

            // Check if the user is already paired with this.
            var oldRelation = await LocalGetRelationAsync(localUser.Id!.Value, localWallboxId);
            if (oldRelation != null)
            {
                return EvseServiceState.Exists;
            }

            await LocalSaveRelationAsync(localUser.Id.Value, localWallboxId);
            return EvseServiceState.Inserted;
        }

        private async Task<int> LocalSaveEvseAsync(IEvse evse)
        {
            // The cast throws InvalidCastException unless evse is an EvseDto. The entity is then
            // built in two mapping steps: EvseDto to WallboxDto, then WallboxDto to Wallbox.
            Wallbox wb = _mapper.Map<Wallbox>(_mapper.Map<WallboxDto>((EvseDto)evse));
            // The value returned by InsertAsync serves as the local wallbox id for the relation
            // row.
            var id = await _wallboxRepository.InsertAsync(wb);
            return id;
        }
        
        private async Task<int> LocalSaveEvseAsync(IWallboxDto wallboxDto)
        {
            Wallbox wb = _mapper.Map<Wallbox>(wallboxDto);
            var id = await _wallboxRepository.InsertAsync(wb);
            return id;
        }

        private async Task LocalSaveRelationAsync(int localUserId, int localWallboxId)
        {
            // New pairings always start as non-favourite, with Updated set in UTC.
            await _userWallboxRepository.InsertAsync(new UserWallbox
            {
                UserId = localUserId,
                WallboxId = localWallboxId,
                Updated = DateTime.UtcNow,
                Favorite = false
            });
        }

        private async Task<UserWallbox?> LocalGetRelationAsync(int localUserId, int localWallboxId)
        {
            return await _userWallboxRepository.GetRelationAsync(localUserId, localWallboxId);
        }

        /// <summary>
        /// Update evse config
        /// </summary>
        /// <param name="wallboxDto"></param>
        /// <returns></returns>
        /// <exception cref="ConnectivityException"></exception>
        public async Task UpdateRemoteEvseAsync(IWallboxDto wallboxDto)
        {
            // Needs connectivity and an existing local row; otherwise it throws before any write.
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }
            WallboxExtension.DisableAutomaticUpdateIfOcppEnabled(wallboxDto);
            // The mapped entity holds only DTO data, so the identity and connection date from the
            // stored row are copied onto it below.
            Wallbox wallbox = _mapper.Map<Wallbox>(wallboxDto);

            var localWallbox = await _wallboxRepository.GetFromSerialNumberAsync(wallbox.SerialNumber) ?? throw new Exception("Evse not found in local DB");
            
            wallbox.Id = localWallbox.Id;
            wallbox.Updated = DateTime.UtcNow;
            wallbox.ConnectionDate = localWallbox.ConnectionDate;
            
            // Outside OCPP mode the stored OcppServer is kept, so editing a non-OCPP charger
            // doesn't overwrite the server saved earlier.
            if (!wallboxDto.WallboxAttribute.IsOcppMode)
            {
                wallbox.OcppServer = localWallbox.OcppServer;
            }
            
            await _wallboxRepository.UpdateAsync(wallbox);
            
            // The attribute is built for the local wallbox id, then upserted by entity type and
            // local entity id.
            var attribute = wallbox.GetAttribute(localWallbox.Id!.Value);
            var old = await _attributeRepository.GetByLocalId(attribute.EntityType, attribute.LocalEntityId);
            if(old == null) await _attributeRepository.InsertAsync(attribute);
            else
            {
                // The existing record is kept; only its attributes and EntityId are replaced.
                old.Attributes = attribute.Attributes;
                old.EntityId = attribute.EntityId;
                await _attributeRepository.UpdateAsync(old);
            }

            // The remote update runs after the local writes. If it throws, the local changes and
            // the attribute row stay, and the cleanup and event below are skipped.
            await _evseApiResource.UpdateEvseAttributes(wallbox.SerialNumber, _mapper.Map<UpdateEvseRequestContract>(wallbox));
            
            // Reached only after the API call succeeds. The attribute built above is deleted, and
            // all pending wallbox upload records for this serial are cleared.
            await _attributeRepository.DeleteAsync(attribute);
            
            await _wallboxToUploadRepository.DeleteAllLocalRecordsBySerialNumber(wallboxDto.SerialNumber);
            TriggerEvseUpdated(wallboxDto.SerialNumber);
        }

        /// <summary>
        /// Update evse last connected date
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task LocalUpdateLastConnectedAsync(string serialNumber)
        {
            Wallbox? wallbox = await _wallboxRepository.GetFromSerialNumberAsync(serialNumber);
            wallbox.ConnectionDate = DateTime.UtcNow;
            await _wallboxRepository.UpdateAsync(wallbox);
        }

        ///<summary>Update evse firmware versions</summary>
        public async Task UpdateEvseFirmwareVersionAsync(IWallboxDto dto, string stmVersion, string espVersion)
        {
            // Runs before dto is mapped into the request below, so that request reflects any
            // change this call makes.
            WallboxExtension.DisableAutomaticUpdateIfOcppEnabled(dto);
            var localWallbox = await _wallboxRepository.GetFromSerialNumberAsync(dto.SerialNumber);
            // With no local row there is no work at all: no remote call, no queueing and no event.
            if (localWallbox == null)
            {
                return;
            }
            localWallbox.StmVersion = stmVersion;
            localWallbox.ESP32 = espVersion;
            localWallbox.Updated = DateTime.UtcNow;

            await _wallboxRepository.UpdateAsync(localWallbox);
            // Built after the version fields are set, so it carries the new versions. It is used
            // only on the offline path.
            var attribute = localWallbox.GetAttribute(localWallbox.Id!.Value);

            // Online, the API gets the dto mapping with the new versions forced in. Offline, the
            // versions are queued for upload and the attribute row is stored locally.
            if (!_connectionService.IsDisconnected())
            {
                var request = _mapper.Map<UpdateEvseRequestContract>(dto);
                request.StmVersion = stmVersion;
                request.ESP32 = espVersion;
                await _evseApiResource.UpdateEvseAttributesWhenPairing(localWallbox.SerialNumber, request);
            }
            else
            {
                await InsertLocalEvseFirmwareToUpload(dto.SerialNumber, espVersion, stmVersion);
                
                // Looks up the existing row by entity type "DEVICE" and local id. Its Id is copied
                // onto the new attribute so the update replaces that row rather than adding a
                // second one.
                var localAttribute = await _attributeRepository.GetByLocalId("DEVICE", localWallbox.Id.Value);
                if (localAttribute == null)
                {
                    await _attributeRepository.InsertAsync(attribute);
                }
                else
                {
                    attribute.Id = localAttribute.Id;
                    await _attributeRepository.UpdateAsync(attribute);
                }
            }

            // On both paths, any pending updateable-firmware record for this serial is removed
            // once the versions are recorded.
            var fwToDelete = await _updateableFirmwaresRepository.GetBySerial(dto.SerialNumber);
            if (fwToDelete != null)
            {
                await _updateableFirmwaresRepository.DeleteAsync(fwToDelete);
            }

            TriggerEvseUpdated(dto.SerialNumber);
        }
        
        /// <summary>
        /// Insert local evse firmware version when offline
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="esp"></param>
        /// <param name="stm"></param>
        /// <returns></returns>
        public async Task InsertLocalEvseFirmwareToUpload(string serialNumber, string esp, string stm)
        {
            // Keeps at most one pending record per serial number; a later call overwrites the
            // versions and the timestamp. Example: calls with (e1, s1) then (e2, s2) leave one
            // record holding e2 and s2.
            WallboxFirmwareToUpload? wbToUploadFw = await _wallboxFirmwareToUploadRepository.GetBySerialNumber(serialNumber);
            if (wbToUploadFw == null)
            {
                var newWallboxFW = new WallboxFirmwareToUpload
                {
                    SerialNumber = serialNumber,
                    EspVersion = esp,
                    StmVersion = stm,
                    Updated = DateTime.UtcNow
                };
                await _wallboxFirmwareToUploadRepository.InsertAsync(newWallboxFW);
            }
            else
            {
                wbToUploadFw.Updated = DateTime.UtcNow;
                wbToUploadFw.EspVersion = esp;
                wbToUploadFw.StmVersion = stm;
                await _wallboxFirmwareToUploadRepository.UpdateAsync(wbToUploadFw);
            }
        }
        
        /// <summary>
        /// Update evse attributes <see cref="ConnectivityTypeForScenario"/>
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="connectivityTypeForScenario"></param>
        /// <returns></returns>
        public async Task UpdateEvseAttributesAsync(string serialNumber, ConnectivityTypeForScenario connectivityTypeForScenario)
        {
            // No connectivity check here. An API failure propagates and EvseUpdated is not raised.
            var request = new PatchConnectivityTypeForScenarioRequestContract{ConnectivityTypeForScenario =  connectivityTypeForScenario};
            await _evseApiResource.PatchEvseAttributes(serialNumber, request);
            TriggerEvseUpdated(serialNumber);
        }
        
        
        /// <summary>
        /// Update evse attributes <see cref="PatchEvseOcppDto"/>
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task UpdateEvseAttributesAsync(string serialNumber, PatchEvseOcppDto dto)
        {
            // The OCPP DTO is mapped to its request contract and sent through the same patch call
            // as the scenario overload. An API failure likewise skips the event.
            PatchEvseOcppRequestContract request = _mapper.Map<PatchEvseOcppRequestContract>(dto);
            await _evseApiResource.PatchEvseAttributes(serialNumber, request);
            TriggerEvseUpdated(serialNumber);
        }
    }
}
