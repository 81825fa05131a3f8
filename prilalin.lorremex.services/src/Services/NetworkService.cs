/*
 * Coordinates charging-network operations between the remote network API, an in-memory cache and
 * the local wallbox database. Many public methods first check connectivity and throw
 * ConnectivityException when offline; read methods fall back to cached lists and throw
 * MissingCacheException when nothing is cached. Fetched chargers get a pending-update flag from
 * the OTA service, are inserted locally if absent, are sorted by operation mode then name, and are
 * cached under a per-network key that PairEvse and RemoveWallboxFromNetworkAsync also edit in
 * place. Changes are announced through the weak event manager, using event names that match the
 * public events declared at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using prilalin.lorremex.repositories.Helpers;

namespace prilalin.lorremex.services.Services;

public partial class NetworkService : INetworkService
{
    private readonly INetworkConfigurationService _networkConfigurationService;
    private readonly INetworkRegistryToUploadRepository _networkRegistryToUploadRepository;
    private readonly IUpdateableFirmwaresRepository _updateableFirmwaresRepository;
    private readonly IWallboxMaintenanceRepository _wallboxMaintenanceRepository;
    private readonly INetworkApiResource _networkApiResource;
    private readonly IWallboxRepository _wallboxRepository;
    private readonly IWallboxToUploadRepository _wallboxToUploadRepository;
    private readonly IOTAService _otaService;
    private readonly IMapper _mapper;
    private readonly IWallboxService _wallboxService;
    private readonly IEvseService _evseService;
    private readonly IEvseApiResource _evseApiResource;
    private readonly IConnectionService _connectionService;
    private readonly ICacheRepository _cacheRepository;
    private readonly ISecureStorageHelper _secureStorageHelper;
    /// <summary>
    /// Holds the handlers for the five public events. Every RaiseEvent call passes nameof of one of
    /// those events, so the name string is the key that links a raise to its subscribers.
    /// </summary>
    private readonly IWeakEventManager<StringEventArgs> _weakEventManager;

    public NetworkService(IOTAService otaService, IMapper mapper, IWallboxService wallboxService, IConnectionService connectionService,
        ICacheRepository cacheRepository, INetworkConfigurationService networkConfigurationService,
        INetworkRegistryToUploadRepository networkRegistryToUploadRepository,
        IUpdateableFirmwaresRepository updateableFirmwaresRepository,
        IWallboxMaintenanceRepository wallboxMaintenanceRepository, INetworkApiResource networkApiResource, IWallboxRepository wallboxRepository,
        IWallboxToUploadRepository wallboxToUploadRepository, ISecureStorageHelper secureStorageHelper, IWeakEventManager<StringEventArgs> weakEventManager, IEvseService evseService, IEvseApiResource evseApiResource)
    {
        _otaService = otaService;
        _mapper = mapper;
        _wallboxService = wallboxService;
        _connectionService = connectionService;
        _cacheRepository = cacheRepository;
        _networkConfigurationService = networkConfigurationService;
        _networkRegistryToUploadRepository = networkRegistryToUploadRepository;
        _updateableFirmwaresRepository = updateableFirmwaresRepository;
        _wallboxMaintenanceRepository = wallboxMaintenanceRepository;
        _networkApiResource = networkApiResource;
        _wallboxRepository = wallboxRepository;
        _wallboxToUploadRepository = wallboxToUploadRepository;
        _secureStorageHelper = secureStorageHelper;
        _weakEventManager = weakEventManager;
        _evseService = evseService;
        _evseApiResource = evseApiResource;
    }

    /// <summary>
    /// The cache flag does two jobs. When offline, it allows a read from the "NetworkList" entry.
    /// When online, it allows the fresh list to be stored. Offline with cache false throws
    /// ConnectivityException even if a cached list exists.
    /// </summary>
    public async Task<IList<NetworkWithManagementDto>> GetNetworkListAsync(bool cache = false)
    {
        if (_connectionService.IsDisconnected())
        {
            if (!cache)
                throw new ConnectivityException();

            return _cacheRepository.Get<IList<NetworkWithManagementDto>>("NetworkList")
                   ?? throw new MissingCacheException();
        }

        List<NetworkWithManagementDto> networks = [];
        var fetched = false;

        try
        {
            // The current user's email selects whose networks the API returns. The second argument
            // is passed to the API as-is.
            var email = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var apiNetworks = await _networkApiResource.GetNetworkListAsync(email, true);

            networks.AddRange(apiNetworks.Select(item => _mapper.Map<NetworkWithManagementDto>(item)));
            fetched = true;
            return networks;
        }
        finally
        {
            // The list is cached only when the fetch completed, so a failed fetch keeps the
            // previously cached list.
            if (cache && fetched)
                _cacheRepository.Add<IList<NetworkWithManagementDto>>("NetworkList", networks);
        }
    }

    /// <summary>
    /// The server pairing happens first, so the local database and cache change only after the API
    /// call returns. An exception from the API leaves both untouched.
    /// </summary>
    public async Task PairEvse(IWallboxDto wallboxDto, NetworkDto networkDto, bool updateLocalWb)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        var pairEvseContract = _mapper.Map<PairEvseContract>(wallboxDto);
        var pairNetworkContract = _mapper.Map<PairNetworkContract>(networkDto);

        var evseToNetworkContract = new PairEvseToNetworkRequestContract(pairEvseContract, pairNetworkContract);

        await _networkApiResource.PairEvse(networkDto.Uid, evseToNetworkContract);


        if (updateLocalWb)
        {
            var wallbox = _mapper.Map<Wallbox>(wallboxDto);
            // Throws a plain Exception when no local row matches the serial number. At that point
            // the server pairing has already completed.
            var wallboxInLocalDb = await _wallboxRepository.GetFromSerialNumberAsync(wallbox.SerialNumber)
                                   ?? throw new Exception("Wallbox not found in local DB");

            // Copying the stored Id makes UpdateAsync overwrite the existing row. ConnectionDate
            // is kept from that row, while Updated is stamped with the current UTC time.
            wallbox.Id = wallboxInLocalDb.Id;
            wallbox.Updated = DateTime.UtcNow;
            wallbox.ConnectionDate = wallboxInLocalDb.ConnectionDate;

            if (!wallboxDto.WallboxAttribute.IsOcppMode)
            {
                // user has not inserted OCPP url, let's use the old one
                wallbox.OcppServer = wallboxInLocalDb.OcppServer;
            }


            await _wallboxRepository.UpdateAsync(wallbox);
            // Pending upload records for this serial are dropped only after the local row has been
            // rewritten from the paired DTO.
            await _wallboxToUploadRepository.DeleteAllLocalRecordsBySerialNumber(wallboxDto.SerialNumber);
            _wallboxService.TriggerWallboxUpdated(wallboxDto.SerialNumber);
        }

        var cacheKey = CacheKeyHelper.GetEvsesInNetworkCacheKey(networkDto.Uid);
        // ToList gives a mutable copy of the cached sequence, so the paired charger can be
        // appended and the copy stored back under the same key.
        var wallboxes = _cacheRepository.Get<IEnumerable<IEvse>>(cacheKey)?.ToList();

        if (wallboxes == null)
        {
            // With nothing cached for the network, the cache is seeded with a one-element list
            // holding just the paired charger.
            _cacheRepository.Add<IEnumerable<IEvse>>(cacheKey, [
                _mapper.Map<EvseDto>(wallboxDto)
            ]);
        }
        else
        {
            wallboxes.Add(_mapper.Map<EvseDto>(wallboxDto));
            _cacheRepository.Add(cacheKey, wallboxes);
        }

        // triggers the refresh of the current page
        TriggerNetworkUpdated(networkDto.Uid);
    }

    /// <summary>
    /// Returns null when the API reports no usable network for the charger. InnerGetNetworkByEvse
    /// decides which API errors become null.
    /// </summary>
    public async Task<NetworkDto?> GetNetworkByEvse(string serialNumber, bool checkDeviceIsInBucketNetwork = false)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        return await InnerGetNetworkByEvse(serialNumber, checkDeviceIsInBucketNetwork);
    }

    public async Task AddMemberToNetworkAsync(
        string networkUid,
        string userEmailToAdd,
        MemberRole memberRole,
        IEnumerable<string> wbSerialNumbers = null!)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        // A null serial list, which is also the default, is replaced by an empty array before the
        // request contract is built.
        var insertMemberInNetworkRequestContract =
            InsertMemberInNetworkRequestContract.Create(userEmailToAdd, memberRole,
                wbSerialNumbers ?? Array.Empty<string>());

        await _networkApiResource.InsertMember(networkUid, insertMemberInNetworkRequestContract);

        _weakEventManager.RaiseEvent(this, new StringEventArgs(networkUid), nameof(OnNetworkMembersUpdated));
    }

    /// <summary>
    /// Order matters here. The member is removed on the server first, then firmware entries for the
    /// network's chargers are dropped, then local chargers are cleaned up when the removed member
    /// is the current user.
    /// </summary>
    public async Task RemoveMemberFromNetworkAsync(MemberDto member)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        await _networkApiResource.RemoveMember(member.Network.Uid, member.User.Email);
        await DeleteUpdateableFirmwareIfNeeded(member.Network.Uid);

        var networkIdentityId = member.User.UserAttribute.IdentityId;
        var currentUserIdentityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();

        // The member and the current user are compared by identity id, not by email.
        if (networkIdentityId.Equals(currentUserIdentityId))
        {
            // delete evses locally
            var evsesInNetwork =
                await GetManageableEvsesInNetworkAsync(member.Network.Uid, true);

            // GetManageableEvsesInNetworkAsync inserts any charger missing from the local
            // database. Every listed serial therefore exists locally when this loop deletes it.
            foreach (var evse in evsesInNetwork)
            {
                await _wallboxService.LocalDeleteAsync(evse.SerialNumber);
            }
        }

        _weakEventManager.RaiseEvent(this, new StringEventArgs(member.Network.Uid), nameof(OnNetworkMembersUpdated));
    }

    /// <summary>
    /// forceCache reads from the cache even when online, but only if cache is also true. For
    /// example, forceCache true with cache false throws ConnectivityException while connected.
    /// </summary>
    public async Task<IList<MemberDto>> GetAllMembersInNetworkAsync(NetworkDto networkDto, bool cache = false, bool forceCache = false)
    {
        var cacheKey = CacheKeyHelper.GetMembersInNetworkCacheKey(networkDto.Uid);


        if (_connectionService.IsDisconnected() || forceCache)
        {
            if (!cache)
                throw new ConnectivityException();

            return _cacheRepository.Get<IList<MemberDto>>(cacheKey) ?? throw new MissingCacheException();
        }

        var membersContract = await _networkApiResource.GetAllMembers(networkDto.Uid);
        var members = _mapper.Map<IList<MemberDto>>(membersContract);

        // Every member gets the caller's network instance, so cached members point at that same
        // DTO. The only administrator is marked, since the network cannot be left without one.
        var admins = members.Count(x => x.Role == MemberRole.Administrator);
        // With exactly one Administrator, only that member gets IsLastAdmin true. With two or more
        // Administrators, every member gets false.
        foreach (var memberDto in members)
        {
            memberDto.Network = networkDto;
            memberDto.IsLastAdmin = admins == 1 && memberDto.Role == MemberRole.Administrator;
        }

        if (cache)
            _cacheRepository.Add(cacheKey, members);

        return members;
    }

    public async Task<IEnumerable<NetworkRegistryToUploadDto>> GetAllLocalNetworkRegistryToUpload()
    {
        var networks = await _networkRegistryToUploadRepository.GetAllAsync();

        // Select is deferred, so each DTO is mapped when the result is enumerated, and again on
        // every later enumeration.
        return networks.Select(x => _mapper.Map<NetworkRegistryToUploadDto>(x));
    }

    /// <summary>
    /// No connectivity check is made here. A NotFoundException becomes null, while any other
    /// exception from the API propagates.
    /// </summary>
    public async Task<NetworkDto?> GetNetworkByUid(string uid)
    {
        try
        {
            var network = await _networkApiResource.GetNetworkByUid(uid);

            return _mapper.Map<NetworkDto>(network);
        }
        catch (NotFoundException)
        {
            return null;
        }
    }

    public async Task<IList<IWallboxDto>> GetMemberEvsesInNetworkByUid(string uid, string userEmail)
    {
        // Reads straight from the API, with no connectivity check and no caching.
        var evses = await _networkApiResource.GetMemberEvses(uid, userEmail);

        return _mapper.Map<IList<IWallboxDto>>(evses);
    }

    /// <summary>
    /// Delegates to GetManageableWallboxesInNetworkAsync. That call also refreshes the per-network
    /// cache and may insert chargers into the local database.
    /// </summary>
    public async Task<IList<IWallboxDto>> GetMyWallboxInNetworkByUidAsync(string uid) =>
        (await GetManageableWallboxesInNetworkAsync(uid)).ToList();

    public async Task InsertLocalNetworkRegistryToUpload(NetworkDto networkDto)
    {
        var record = _mapper.Map<NetworkRegistryToUploadDto>(networkDto);

        // This timestamp is what UpdateNetworkAsync later compares with the server's Updated value
        // to decide whether local edits win.
        record.Updated = DateTime.UtcNow;

        var networkRegistryToUpload = _mapper.Map<NetworkRegistryToUpload>(record);

        await _networkRegistryToUploadRepository.InsertAsync(networkRegistryToUpload);
    }

    /// <summary>
    /// When offline, the cached list is returned as stored, without the OTA or local-database steps
    /// below.
    /// </summary>
    public async Task<IEnumerable<IEvse>> GetManageableEvsesInNetworkAsync(string uid, bool isAdmin = true)
    {
        var cacheKey = CacheKeyHelper.GetEvsesInNetworkCacheKey(uid);

        if (_connectionService.IsDisconnected())
        {
            return _cacheRepository.Get<IEnumerable<IEvse>>(cacheKey)
                   ?? throw new MissingCacheException();
        }

        var evses = new List<IEvse>();
        var fetched = false;
        try
        {
            var apiEvses = await _networkApiResource.GetEvses(uid);
            var wallboxData = _mapper.Map<IEnumerable<EvseDto>>(apiEvses);

            foreach (var evse in wallboxData)
            {
                // Chargers are processed one at a time. The OTA check and the local-existence
                // check are awaited for each charger before the next one starts.
                evse.PendingUpdate = await _otaService.ThereIsWallboxUpdate(evse.SerialNumber);
                evses.Add(evse);

                // Only chargers missing locally are inserted. Existing local rows are not updated
                // from the API data.
                if (!await _wallboxService.CheckIfExistsInLocalAsync(evse.SerialNumber))
                    await _evseService.LocalInsertEvseAndRelationAsync(evse);
            }

            List<IEvse> wbs = new();
            // Sorting by OperationMode and then EvseName means that, for two chargers in the same
            // mode named "B" and "A", "A" comes first.
            wbs.AddRange(
                evses.OrderBy(wb => wb.OperationMode)
                    .ThenBy(wb => wb.EvseName));

            evses = wbs;
            fetched = true;
            return evses;
        }
        finally
        {
            // The list is cached only when it was fully built, so a failed fetch keeps the
            // previously cached list.
            if (fetched)
                _cacheRepository.Add(cacheKey, evses);
        }
    }


    /// <summary>
    /// Follows the same fetch, enrich and sort steps as GetManageableEvsesInNetworkAsync and shares
    /// its cache key. The cache holds the IEvse list, which is mapped to IWallboxDto on the way
    /// out, both online and offline.
    /// </summary>
    public async Task<IEnumerable<IWallboxDto>?> GetManageableWallboxesInNetworkAsync(string uid,
        bool isAdmin = true)
    {
        var cacheKey = CacheKeyHelper.GetEvsesInNetworkCacheKey(uid);

        if (_connectionService.IsDisconnected())
        {
            var wallboxes = _cacheRepository.Get<IEnumerable<IEvse>>(cacheKey)
                            ?? throw new MissingCacheException();

            return _mapper.Map<IEnumerable<IWallboxDto>>(wallboxes);
        }

        var evses = new List<IEvse>();
        var fetched = false;
        try
        {
            var apiEvses = await _networkApiResource.GetEvses(uid);
            var wallboxData = _mapper.Map<IEnumerable<EvseDto>>(apiEvses);

            foreach (var evse in wallboxData)
            {
                evse.PendingUpdate = await _otaService.ThereIsWallboxUpdate(evse.SerialNumber);
                evses.Add(evse);

                if (!await _wallboxService.CheckIfExistsInLocalAsync(evse.SerialNumber))
                    await _evseService.LocalInsertEvseAndRelationAsync(evse);
            }

            List<IEvse> wbs = new();
            wbs.AddRange(
                evses.OrderBy(wb => wb.OperationMode)
                    .ThenBy(wb => wb.EvseName));

            evses = wbs;
            fetched = true;
            return _mapper.Map<IEnumerable<IWallboxDto>>(evses);
        }
        finally
        {
            // What gets cached is the sorted IEvse list, not the mapped IWallboxDto result. This
            // keeps the entry readable by the other methods that use this key.
            if (fetched)
                _cacheRepository.Add(cacheKey, evses);
        }
    }

    /// <summary>
    /// Fills the per-network cache from chargers the caller already holds, with no API call. When
    /// the input has no chargers, completed is set and an empty list overwrites whatever was cached
    /// for that network.
    /// </summary>
    public async Task CacheManageableEvseInNetworkAsync(NetworkEvsesDto favouritesNetworkEvses)
    {
        var cacheKey = CacheKeyHelper.GetEvsesInNetworkCacheKey(favouritesNetworkEvses.Network.Uid);

        List<IEvse> evses = new();
        var completed = false;
        try
        {
            if (!favouritesNetworkEvses.Evses.SafeAny())
            {
                completed = true;
                return;
            }

            foreach (var evse in favouritesNetworkEvses.Evses)
            {
                evse.PendingUpdate = await _otaService.ThereIsWallboxUpdate(evse.SerialNumber);
                evses.Add(evse);

                if (!await _wallboxService.CheckIfExistsInLocalAsync(evse.SerialNumber))
                    await _evseService.LocalInsertEvseAndRelationAsync(evse);
            }

            List<IEvse> sortedEvses = new();
            sortedEvses.AddRange(
                evses.OrderBy(wb => wb.OperationMode)
                    .ThenBy(wb => wb.EvseName));

            evses = sortedEvses;
            completed = true;
        }
        finally
        {
            if (completed)
                _cacheRepository.Add(cacheKey, evses);
        }
    }

    public async Task UpdateNetworkAsync(NetworkDto networkDto, NetworkDataToUploadDto? networkToUploadDataDto = null)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        // Validation runs before any network write. Any result other than Ok aborts with a plain
        // Exception that carries the result.
        var validationResult = await _networkConfigurationService.IsConfigurationValid(networkDto);

        if (validationResult != ConfigurationTreeValidationResult.Ok)
            throw new Exception($"Unable to save network. Error: {validationResult}");

        // Without pending upload data, the caller's DTO is sent unchanged and the updated event is
        // raised.
        if (networkToUploadDataDto is null)
        {
            await UpdateNetworkWithoutEventHandlerAsync(networkDto);
            TriggerNetworkUpdated(networkDto.Uid);
            return;
        }

        var localNetworkUpdate = _mapper.Map<NetworkRegistryToUpload>(networkToUploadDataDto.NetworkRegistryToUploadDto);
        // A null from GetNetworkByUid, meaning the server answered not found, is turned into a
        // plain Exception here.
        var currentNetworkVersion = await GetNetworkByUid(networkDto.Uid) ?? throw new Exception("Network not found on TB");

        // Local edits win only when their timestamp is strictly later than the server's. For
        // example, a local Updated of 10:05 against a server Updated of 10:00 copies the local
        // values into networkDto; an equal or earlier local time leaves the caller's values as
        // they are.
        if (localNetworkUpdate.Updated > currentNetworkVersion.NetworkAttributeDto.Updated)
            UpdateNetworkRegistryFromLocal(localNetworkUpdate, networkDto);

        await UpdateNetworkWithoutEventHandlerAsync(networkDto);
        // Pending records for this network are deleted whether or not the local values were
        // applied.
        await _networkRegistryToUploadRepository.DeleteAllLocalRecordsByUid(localNetworkUpdate.Uid);

        // This raises the same event that TriggerNetworkUpdated raises.
        _weakEventManager.RaiseEvent(this, new StringEventArgs(networkDto.Uid), nameof(OnNetworkUpdated));
    }

    /// <summary>
    /// Overwrites six attributes, plus Updated, on the caller's DTO in place. The DTO that is then
    /// sent therefore carries the local timestamp.
    /// </summary>
    private static void UpdateNetworkRegistryFromLocal(NetworkRegistryToUpload localNetworkUpdate, NetworkDto networkDto)
    {
        networkDto.NetworkAttributeDto.Country = localNetworkUpdate.Country;
        networkDto.NetworkAttributeDto.DisplayName = localNetworkUpdate.DisplayName;
        networkDto.NetworkAttributeDto.Address = localNetworkUpdate.Address;
        networkDto.NetworkAttributeDto.ZipCode = localNetworkUpdate.ZipCode;
        networkDto.NetworkAttributeDto.City = localNetworkUpdate.City;
        networkDto.NetworkAttributeDto.TimeZone = localNetworkUpdate.TimeZone;
        networkDto.NetworkAttributeDto.Updated = localNetworkUpdate.Updated;
    }

    /// <summary>
    /// Sends the update without raising any event, so each caller raises the event it needs.
    /// </summary>
    private async Task UpdateNetworkWithoutEventHandlerAsync(NetworkDto networkDto)
    {
        var updateNetworkContract = _mapper.Map<UpdateNetworkRequestContract>(networkDto);

        await _networkApiResource.UpdateNetwork(updateNetworkContract);
    }

    public async Task InsertNetworkAsync(
        NetworkDto networkDto)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        var insertNetworkContract = _mapper.Map<InsertNetworkRequestContract>(networkDto);

        // The admin user is set to the signed-in user's email, replacing whatever the mapping
        // produced.
        insertNetworkContract.AdminUser = await _secureStorageHelper.GetCurrentUserEmailAsync();

        var response = await _networkApiResource.InsertNetwork(insertNetworkContract);

        // The event carries the Uid from the server response, because the new network's Uid comes
        // from that response.
        _weakEventManager.RaiseEvent(this, new StringEventArgs(response.Uid), nameof(OnNetworkInserted));
    }

    public async Task DeleteNetworkAsync(string networkUid)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        // The user's chargers are read while the network still exists (a deleted network has no
        // charger list); their firmware is dropped only after the server deletion succeeds.
        var myWallboxes = await GetMyWallboxInNetworkByUidAsync(networkUid);

        await _networkApiResource.DeleteNetwork(networkUid);

        // Firmware cleanup works from the charger list read before the deletion, and only runs
        // after the server deletion succeeded.
        foreach (var wallbox in myWallboxes)
            await _updateableFirmwaresRepository.DeleteUpdateableFirmwareIfNeeded(wallbox.SerialNumber);

        _weakEventManager.RaiseEvent(this, new StringEventArgs(networkUid), nameof(OnNetworkDeleted));
    }

    /// <summary>
    /// No connectivity check is made. The charger is inserted into the network identified by the
    /// literal "Bucket".
    /// </summary>
    public async Task AddWallboxToBucket(string serialNumber)
    {
        var insertWallboxRequestContract = new InsertWallBoxInNetworkRequestContract(
            serialNumber);

        await _networkApiResource.InsertEvse("Bucket", insertWallboxRequestContract);
    }

    public async Task RemoveWallboxFromNetworkAsync(string serialNumber, string networkUid)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        // The server removal comes first, so the local row, firmware entry, event and cache are
        // changed only after it succeeds.
        await _networkApiResource.RemoveEvseFromNetwork(networkUid, serialNumber);

        // remove record from local DB (we don't want them)
        await _wallboxService.LocalDeleteAsync(serialNumber);

        await _updateableFirmwaresRepository.DeleteUpdateableFirmwareIfNeeded(serialNumber);

        // The event is raised before the cache is edited, so a handler that reads the cache right
        // away may still see the removed charger.
        _weakEventManager.RaiseEvent(this, new NetworkUpdatedEventArgs(networkUid, NetworkUpdatedReason.EvseRemovedFromNetwork), nameof(OnNetworkUpdated));

        // remove also from cache
        var cacheKey = CacheKeyHelper.GetEvsesInNetworkCacheKey(networkUid);
        var wallboxes = _cacheRepository.Get<IEnumerable<IEvse>>(cacheKey)?.ToList();

        // Without a cached list for the network there is nothing to edit.
        if (wallboxes == null) return;

        // Only the first charger with this serial number is removed. If none matches, the
        // unchanged list is stored back.
        var wallboxToRemove = wallboxes.FirstOrDefault(x => x.SerialNumber == serialNumber);

        if (wallboxToRemove != null)
            wallboxes.Remove(wallboxToRemove);

        _cacheRepository.Add(cacheKey, wallboxes);
    }

    public async Task<MemberDto> ChangeMemberRoleInNetworkAsync(MemberDto memberDto, MemberRole role)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        await _networkApiResource.ChangeMemberRole(memberDto.Network.Uid, memberDto.User.Email, new MemberRoleChangeRequestContract
        {
            MemberRole = role
        });

        // The caller's DTO gets the new role only after the server accepted the change, and that
        // same DTO is returned.
        memberDto.Role = role;

        // When the new role is MemberRole.Admin, firmware entries for the chargers listed in the
        // network are dropped.
        if (role == MemberRole.Admin)
            await DeleteUpdateableFirmwareIfNeeded(memberDto.Network.Uid);
        
        // Two events fire in sequence: members-updated and then role-updated, both carrying the
        // network Uid.
        _weakEventManager.RaiseEvent(this, new StringEventArgs(memberDto.Network.Uid), nameof(OnNetworkMembersUpdated));
        _weakEventManager.RaiseEvent(this, new StringEventArgs(memberDto.Network.Uid), nameof(OnNetworkMemberRoleUpdated));
        return memberDto;
    }

    /// <summary>
    /// Goes through GetMyWallboxInNetworkByUidAsync, so it refreshes the per-network cache as a
    /// side effect.
    /// </summary>
    private async Task DeleteUpdateableFirmwareIfNeeded(string networkUid)
    {
        var myWallboxes = await GetMyWallboxInNetworkByUidAsync(networkUid);

        foreach (var iwallboxDto in myWallboxes)
            await _updateableFirmwaresRepository.DeleteUpdateableFirmwareIfNeeded(iwallboxDto.SerialNumber);
    }

    #region private

    /// <summary>
    /// Translates API errors into results. The bucket error code gives
    /// DeviceIsInBucketNetworkException when checkDeviceIsInBucketNetwork is true, and null
    /// otherwise. The not-filled and not-pairable codes give null. A NotFoundException gives null.
    /// Any other codes, or none, rethrow the original exception.
    /// </summary>
    private async Task<NetworkDto?> InnerGetNetworkByEvse(string serialNumber, bool checkDeviceIsInBucketNetwork)
    {
        try
        {
            var network = await _networkApiResource.GetNetworkByEvse(serialNumber);

            return _mapper.Map<NetworkDto>(network);
        }
        catch (UnprocessableEntityException ex)
        {
            if (ex.ErrorCodes.SafeAny())
            {
                if (ex.ErrorCodes.Contains(ServiceResponseErrorStatus.BucketUnprocessableEntity))
                {
                    if (checkDeviceIsInBucketNetwork)
                    {
                        throw new DeviceIsInBucketNetworkException("Device is in bucket network", ex.ErrorCodes);
                    }
                    return null;
                }

                if (ex.ErrorCodes.Contains(ServiceResponseErrorStatus.EvseNotFilledErr))
                    return null;

                if (ex.ErrorCodes.Contains(ServiceResponseErrorStatus.DeviceNotPairableErr))
                    return null;
            }

            // A bare throw rethrows the caught exception with its original stack trace.
            throw;
        }
        catch (NotFoundException)
        {
            return null;
        }
    }

    public async Task<int[]> GetAvailableSlaveIds(NetworkDto networkDto)
    {
        // Candidate ids run from 1 up to SlaveNumber inclusive. For example, SlaveNumber 4 with
        // used ids {2, 4} returns [1, 3]. A SlaveNumber of 0 gives an empty array, and a negative
        // one makes Enumerable.Range throw ArgumentOutOfRangeException.
        var arr = Enumerable.Range(1, networkDto.NetworkAttributeDto.SlaveNumber);
        var usedSlaveIds = await GetAlreadyUsedSlaveIds(networkDto);
        if (!usedSlaveIds.SafeAny())
            return arr.ToArray();
        return
            arr.Where(x => !usedSlaveIds.Contains((byte)x)).ToArray();
    }

    /// <summary>
    /// No connectivity check is made. After the API call, the charger and then the network update
    /// events are raised so that open pages refresh.
    /// </summary>
    public async Task UpdateEvseRechargeModality(string serialNumber, UpdateEvseRechargeModalityDto updateEvseRechargeModalityDto, string networkUid)
    {
        var request = _mapper.Map<UpdateEvseRechargeModalityContract>(updateEvseRechargeModalityDto);
        await _evseApiResource.UpdateEvseRechargeModality(serialNumber, request);

        // triggers the refresh of the current page
        _evseService.TriggerEvseUpdated(serialNumber);
        TriggerNetworkUpdated(networkUid);
    }

    /// <summary>
    /// Reads slave ids from the network's chargers. If a ConnectivityException surfaces, it uses
    /// the slave ids of the wallboxes stored in the maintenance repository instead. An empty source
    /// gives an empty list.
    /// </summary>
    private async Task<List<byte>> GetAlreadyUsedSlaveIds(NetworkDto networkDto)
    {
        try
        {
            var wallboxes = await GetMyWallboxInNetworkByUidAsync(networkDto.Uid);
            if (!wallboxes.SafeAny()) return new();

            return wallboxes.Select(x => x.WallboxAttribute.SlaveId).ToList();
        }
        catch (ConnectivityException e)
        {
            _ = e;
            var offlineSavedWb = await _wallboxMaintenanceRepository.GetAllAsync();

            if (!offlineSavedWb.SafeAny()) return new();

            return offlineSavedWb.Select(x => x.SlaveId).ToList();
        }
    }
    #endregion

    public async Task SetEcoTypeSchedule(string networkUid, IEnumerable<ScheduleDto> schedules, bool? selfConsumptionEnabledOutOfTimeSlot)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        var schedulesList = new List<EcoScheduleContract>();

        // Each ScheduleDto expands into one to three timeframe contracts for the same day. For
        // example, a day with Start1/End1 and Start3/End3 but no Start2 yields two contracts.
        foreach (var schedule in schedules)
        {
            // The first timeframe is required. A missing Start1 or End1 on any schedule throws
            // before the API is called, so no partial schedule is sent.
            if (!schedule.Start1.HasValue || !schedule.End1.HasValue)
                throw new Exception("schedule must have at least a timeframe");

            var timeframe = new EcoScheduleContract
            {
                Day = schedule.Day,
                Start = schedule.Start1.Value,
                End = schedule.End1.Value
            };

            schedulesList.Add(timeframe);

            // A later timeframe is added only when both its start and end are present. A start
            // without an end is skipped without error.
            if (schedule.Start2.HasValue && schedule.End2.HasValue)
            {
                var timeframe2 = new EcoScheduleContract
                {
                    Day = schedule.Day,
                    Start = schedule.Start2.Value,
                    End = schedule.End2.Value
                };

                schedulesList.Add(timeframe2);
            }

            if (schedule.Start3.HasValue && schedule.End3.HasValue)
            {
                var timeframe3 = new EcoScheduleContract
                {
                    Day = schedule.Day,
                    Start = schedule.Start3.Value,
                    End = schedule.End3.Value
                };

                schedulesList.Add(timeframe3);
            }
        }

        // An empty schedules sequence sends an empty EcoSchedule array.
        var request = new UpdateEcoModeTypeRequestContract
        {
            EcoSchedule = schedulesList.ToArray(),
            SelfConsumptionEnabledOutOfTimeSlot = selfConsumptionEnabledOutOfTimeSlot
        };

        // The mode sent is always Scheduled, together with the built timeframes.
        await _networkApiResource.UpdateEcoType(networkUid, EcoModeType.Scheduled, request);
        TriggerNetworkUpdated(networkUid);
    }

    public async Task SetEcoType(string networkUid, EcoModeType ecoMode)
    {
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        // Sends only the mode, with no schedule request body.
        await _networkApiResource.UpdateEcoType(networkUid, ecoMode);
        TriggerNetworkUpdated(networkUid);
    }

    /// <summary>
    /// Subscriptions are stored in the weak event manager under the event's own name. The
    /// RaiseEvent calls elsewhere in this class use the same nameof strings to reach these
    /// handlers.
    /// </summary>
    public event EventHandler<StringEventArgs> OnNetworkUpdated
    {
        add => _weakEventManager.AddEventHandler(value, nameof(OnNetworkUpdated));
        remove => _weakEventManager.RemoveEventHandler(value, nameof(OnNetworkUpdated));
    }

    public event EventHandler<StringEventArgs> OnNetworkMembersUpdated
    {
        add => _weakEventManager.AddEventHandler(value, nameof(OnNetworkMembersUpdated));
        remove => _weakEventManager.RemoveEventHandler(value, nameof(OnNetworkMembersUpdated));
    }

    public event EventHandler<StringEventArgs> OnNetworkInserted
    {
        add => _weakEventManager.AddEventHandler(value, nameof(OnNetworkInserted));
        remove => _weakEventManager.RemoveEventHandler(value, nameof(OnNetworkInserted));
    }

    public event EventHandler<StringEventArgs> OnNetworkMemberRoleUpdated
    {
        add => _weakEventManager.AddEventHandler(value, nameof(OnNetworkMemberRoleUpdated));
        remove => _weakEventManager.RemoveEventHandler(value, nameof(OnNetworkMemberRoleUpdated));
    }

    public event EventHandler<StringEventArgs> OnNetworkDeleted
    {
        add => _weakEventManager.AddEventHandler(value, nameof(OnNetworkDeleted));
        remove => _weakEventManager.RemoveEventHandler(value, nameof(OnNetworkDeleted));
    }

    /// <summary>
    /// Public so that code outside this class can ask subscribers to refresh the given network.
    /// </summary>
    public void TriggerNetworkUpdated(string networkUid)
    {
        _weakEventManager.RaiseEvent(this, new StringEventArgs(networkUid), nameof(OnNetworkUpdated));
    }
}
