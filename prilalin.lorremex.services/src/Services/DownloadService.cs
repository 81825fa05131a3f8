/*
 * Brings the app's local stores in line with the backend and downloads charger firmware on
 * request. DownloadAllAsync runs a full sync in a fixed order: it first pushes stored
 * firmware-version reports to the backend, then refreshes the user, countries, app and OTA
 * configuration and device profiles, caches favourite networks, and rebuilds the table of chargers
 * whose assigned firmware differs from what they run. ForceDownloadOta and DownloadOtaOnDemand
 * fetch one STM and one ESP firmware when both are not already stored, and are dropped while
 * another such download is flagged in progress or the device is offline. Every public download
 * method ends by raising DownloadCompleted and sending SyncCompleted. The notification flags set
 * at the end of a full sync drive HasToNotifyDownloadFirmwares and the reminder popup.
 */
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.common.Responses;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Helpers;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.repositories.Models.OfflineEditModels;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.OfflineServices;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services.Dtos;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace prilalin.lorremex.services.Services;

public class DownloadService : IDownloadService
{
    private readonly IMapper _mapper;
    private readonly IConnectionService _connectionService;
    private readonly ISendMessages _sender;
    private readonly IWallboxService _wallboxService;
    private readonly IUpdateableFirmwaresRepository _updateableFirmwaresRepository;
    private readonly IUserRepository _userRepository;
    private readonly IUserBackgroundService _userBackGroundService;
    private readonly INetworkService _networkService;
    private readonly ICacheRepository _cacheRepository;
    private readonly IWallboxFirmwareToUploadRepository _wallboxFirmwareToUploadRepository;
    private readonly ICountriesService _countriesService;
    private readonly ICountriesResource _countriesResource;
    private readonly IEvseApiResource _evseApiResource;
    private readonly ILanguageService _languageService;
    private readonly IMaintenanceUploadService _maintenanceUploadService;
    private readonly IOTAService _otaService;
    private readonly IOtaConfigurationApiResource _otaConfigurationApiResource;
    private readonly IUserApiResource _userApiResource;
    private readonly IAppConfigurationApiResource _appConfigurationApiResource;
    private readonly IFirmwareRepository _firmwareRepository;
    private readonly IDeviceProfileRepository _deviceProfileRepository;
    private readonly IDeviceProfileApiResource _deviceProfileApiResource;
    private readonly IAppConfigurationRepository _appConfigurationRepository;
    private readonly IOtaConfigurationRepository _otaConfigurationRepository;
    private readonly IWeakEventManager<DownloadTriggerEventArgs> _weakEventManager;
    private readonly ILogger<DownloadService> _logger;
    private readonly ISecureStorageHelper _secureStorageHelper;
    /// <summary>
    /// Set only by the two OTA download methods, which return at once while it is true; every
    /// public download method's finally resets it to false.
    /// </summary>
    private bool _inProgress;
    /// <summary>
    /// Set to true in DownloadAllAsync's finally, whether the sync completed or threw.
    /// </summary>
    private bool _firstRunDone;
    /// <summary>
    /// Together with _updatesAvailableAlreadyShown, this decides whether the user is told about
    /// pending firmware; both are set in SetDownloadsAttributes and read by
    /// HasToNotifyDownloadFirmwares.
    /// </summary>
    private bool _updatesAvailable;
    private bool _updatesAvailableAlreadyShown;

    public DownloadService(IConnectionService connectionService, IUserBackgroundService userBackGroundService,
        IUserRepository userRepository, IMapper mapper, ISendMessages sender, IOTAService otaService,
        IFirmwareRepository firmwareRepository, IDeviceProfileRepository deviceProfileRepository,
        IAppConfigurationRepository appConfigurationRepository, IOtaConfigurationRepository otaConfigurationRepository,
        INetworkService networkService, IWallboxService wallboxService, IUpdateableFirmwaresRepository updateableFirmwaresRepository,
        ICacheRepository cacheRepository, IMaintenanceUploadService maintenanceUploadService,
        IWallboxFirmwareToUploadRepository wallboxFirmwareToUploadRepository, ICountriesService countriesService, ILanguageService languageService,
        ISecureStorageHelper secureStorageHelper, IWeakEventManager<DownloadTriggerEventArgs> weakEventManager,
        IUserApiResource userApiResource, IAppConfigurationApiResource appConfigurationApiResource,
        IOtaConfigurationApiResource otaConfigurationApiResource, ICountriesResource countriesResource,
        IEvseApiResource evseApiResource, IDeviceProfileApiResource deviceProfileApiResource, ILogger<DownloadService> logger)
    {
        _connectionService = connectionService;
        _wallboxService = wallboxService;
        _updateableFirmwaresRepository = updateableFirmwaresRepository;
        _userRepository = userRepository;
        _mapper = mapper;
        _userBackGroundService = userBackGroundService;
        _sender = sender;
        _otaService = otaService;
        _firmwareRepository = firmwareRepository;
        _deviceProfileRepository = deviceProfileRepository;
        _appConfigurationRepository = appConfigurationRepository;
        _otaConfigurationRepository = otaConfigurationRepository;
        _networkService = networkService;
        _cacheRepository = cacheRepository;
        _wallboxFirmwareToUploadRepository = wallboxFirmwareToUploadRepository;
        _countriesService = countriesService;
        _languageService = languageService;
        _maintenanceUploadService = maintenanceUploadService;
        _secureStorageHelper = secureStorageHelper;
        _weakEventManager = weakEventManager;
        _userApiResource = userApiResource;
        _appConfigurationApiResource = appConfigurationApiResource;
        _otaConfigurationApiResource = otaConfigurationApiResource;
        _countriesResource = countriesResource;
        _evseApiResource = evseApiResource;
        _deviceProfileApiResource = deviceProfileApiResource;
        _logger = logger;
    }

    /// <summary>
    /// An empty emailForCaching means the user email comes from secure storage. Any step that
    /// throws skips the rest of the sync, but the finally still resets the flags, raises the event
    /// and sends the message, and the exception then propagates to the caller.
    /// </summary>
    public async Task DownloadAllAsync(DownloadTrigger trigger, string emailForCaching = "")
    {
        string activeUser =
            string.IsNullOrEmpty(emailForCaching) ? await _secureStorageHelper.GetCurrentUserEmailAsync() : emailForCaching;

        try
        {
            // Stored version reports are sent before anything is downloaded. The local table is
            // cleared only after every patch has been awaited, so if one patch throws, all rows
            // remain for the next sync.
            List<WallboxFirmwareToUpload> updateList = await GetFwFromLocalAsync();
            if (updateList is { Count: > 0 })
            {
                foreach (var item in updateList)
                {
                    await PatchFirmwareVersionAsync(item);
                }

                await RemoveFwFromLocalAsync();
            }

            // The favourite serial numbers are read once here and later filter the favourite
            // networks.
            var userFavorites = await _wallboxService.GetFavouritesSerialNumbers();

            var tbUser = _mapper.Map<UserDto>(await _userApiResource.GetUserByEmail(activeUser));
            await StartUserDownloadAsync(tbUser);

            var language = await _languageService.GetCurrentLanguage();
            var countries = _mapper.Map<List<CountryDto>>(await _countriesResource.GetAllCountries(language.LanguageIso));
            // The cache key uses the language ISO code, or the parent culture's name when that
            // code is null; for the culture "it-IT", the parent name is "it".
            CacheCountries(countries, language.LanguageIso ?? CultureInfo.CurrentCulture.Parent.Name);

            var tbAppConfiguration = _mapper.Map<AppConfigurationDto>(await _appConfigurationApiResource.GetAppConfiguration());
            await StartAppConfigurationDownloadAsync(tbAppConfiguration);

            var tbOtaConfiguration = _mapper.Map<OtaConfigurationDto>(await _otaConfigurationApiResource.GetOtaConfiguration());
            await StartOtaConfigurationDownloadAsync(tbOtaConfiguration);

            var tbDeviceProfiles = _mapper.Map<List<DeviceProfileDto>>(await _deviceProfileApiResource.GetAll());
            await StartDeviceProfileDownloadAsync(tbDeviceProfiles);

            var localDeviceVersion = new List<Services.Dtos.DeviceVersion>();
            var networkEvsesDto = new List<NetworkEvsesDto>();

            var evsesDto = (await _userApiResource.GetUserEvses(activeUser)).ToList();

            // One entry per network Uid; DistinctBy keeps the Network object of the first charger
            // seen for each Uid.
            var networksWithEvses = evsesDto
                .Select(x => x.Network)
                .DistinctBy(x => x.Uid)
                .ToList();

            // A deferred query that is re-evaluated each time it is enumerated, here and in the
            // join below. It keeps only chargers the user administers whose firmware and software
            // packages are both assigned.
            var networkManageable = evsesDto
                .Where(x => x.IsNetworkAdmin && x.AssignedFirmwarePackage != null && x.AssignedSoftwarePackage != null);

            //add networkEvsesDto
            foreach (var network in networksWithEvses)
            {
                // A network whose chargers are all excluded above still gets an entry with an
                // empty Evses list.
                var networkWallboxes = networkManageable
                    .Where(ev => ev.Network.Uid == network.Uid)
                    .ToList();

                var networkWallboxRemote = new NetworkEvsesDto()
                {
                    Network = _mapper.Map<NetworkWithManagementDto>(_mapper.Map<NetworkDto>(network)),
                    Evses = _mapper.Map<List<EvseDto>>(networkWallboxes).ToList<IEvse>()
                };
                networkEvsesDto.Add(networkWallboxRemote);
            }

            // The Select reassigns Evses, so it works on a deep copy to leave networkEvsesDto's
            // objects as they were. A network with chargers A and B and favourites {B} keeps only
            // B; a network with no favourite charger is dropped.
            var favouritesNetworkWallboxes = networkEvsesDto
                .ToList()
                .DeepClone()
                .Select(network =>
                {
                    network.Evses = network.Evses.Where(x => userFavorites.Contains(x.SerialNumber))
                        .ToList();
                    return network;
                })
                .Where(network => network.Evses.Any())
                .ToList();

            await CacheFavouritesNetworks(favouritesNetworkWallboxes);

            // networksWithEvses is distinct by Uid, so the join yields each manageable charger
            // exactly once, paired with its own network.
            var wallboxesToUpdate =
                from network in networksWithEvses
                join wallbox in networkManageable
                    on network.Uid equals wallbox.Network.Uid
                select new
                {
                    wallbox.AssignedSoftwarePackage,
                    wallbox.AssignedFirmwarePackage,
                    wallbox.SoftwareVersion,
                    wallbox.FirmwareVersion,
                    wallbox.SerialNumber,
                    wallbox.EvseName,
                    wallbox.Network,
                    wallbox.DeviceProfileId
                };

            foreach (var item in wallboxesToUpdate)
            {
                // ActualEsp32Version and ActualStmVersion take the versions the charger runs (its
                // data info); AssignedEsp32Version and AssignedStmVersion and their sizes take the
                // packages assigned by the backend, as the OTA assignment and the dashboard read
                // them. A missing version becomes an empty string.
                var currentItemUpdateableWallboxVersions = new Services.Dtos.DeviceVersion
                {
                    SerialNumber = item.SerialNumber,
                    DeviceName = item.EvseName,
                    ActualEsp32Version = item.SoftwareVersion ?? string.Empty,
                    ActualStmVersion = item.FirmwareVersion ?? string.Empty,
                    AssignedEsp32Version = item.AssignedSoftwarePackage?.Version ?? string.Empty,
                    AssignedEsp32Size = item.AssignedSoftwarePackage?.SizeInBytes ?? 0,
                    AssignedStmVersion = item.AssignedFirmwarePackage?.Version ?? string.Empty,
                    AssignedStmSize = item.AssignedFirmwarePackage?.SizeInBytes ?? 0,
                    DeviceProfileId = item.DeviceProfileId
                };
                localDeviceVersion.Add(currentItemUpdateableWallboxVersions);
            }

            // This must run before SetDownloadsAttributes, which decides on notifications by
            // reading the table just rebuilt.
            await StartUpdateableFirmwaresDownloadAsync(localDeviceVersion);
            await SetDownloadsAttributes(trigger);
        }
        finally
        {
            _firstRunDone = true;
            _inProgress = false;
            _weakEventManager.RaiseEvent(this, new DownloadTriggerEventArgs(trigger), nameof(DownloadCompleted));
            // The message payload is the string form of false.
            _sender.SendMessage(this, NetworkMessage<string>.Create(GetType(), false.ToString(),
                NetworkMessages.SyncCompleted));
        }
    }

    public async Task ForceDownloadOta(Ota ota, DownloadTrigger downloadTrigger)
    {
        // This return is outside the try, so a dropped call raises no DownloadCompleted and sends
        // no message.
        if (_inProgress || _connectionService.IsDisconnected()) return;

        _inProgress = true;

        try
        {
            // When both versions are already stored, the method returns, but the finally still
            // raises the event and sends the message.
            var stmAndEspExists = await AreVersionsAlreadyStoredInLocal(ota.DeviceProfileName, ota.DeviceProfileId,
                ota.Esp.Version, ota.Stm.Version);
            if (stmAndEspExists)
                return;

            var stm = _mapper.Map<Firmware>(_mapper.Map<FirmwareDto>(ota.Stm));
            var esp = _mapper.Map<Firmware>(_mapper.Map<FirmwareDto>(ota.Esp));

            // Each firmware row is inserted before its download, STM first. If the STM download
            // throws, the ESP firmware is neither inserted nor downloaded.
            await _firmwareRepository.InsertAsync(stm);
            await _otaService.DownloadOTAAsync(stm);
            await _firmwareRepository.InsertAsync(esp);
            await _otaService.DownloadOTAAsync(esp);
        }
        finally
        {
            _inProgress = false;
            _weakEventManager.RaiseEvent(this, new DownloadTriggerEventArgs(downloadTrigger),
                nameof(DownloadCompleted));
            _sender.SendMessage(this, NetworkMessage<string>.Create(GetType(), false.ToString(),
                NetworkMessages.SyncCompleted));
        }
    }

    /// <summary>
    /// WallboxesToUpdate must hold at least one charger, because First throws on an empty list. The
    /// check uses the DTO's assigned versions, but the firmware that gets downloaded is whatever
    /// the backend reports for the first charger's serial number.
    /// </summary>
    public async Task DownloadOtaOnDemand(DevicesUpdatesDto devicesUpdatesDto)
    {
        if (_inProgress || _connectionService.IsDisconnected()) return;
        _inProgress = true;
        try
        {
            var stmAndEspExists = await AreVersionsAlreadyStoredInLocal(devicesUpdatesDto.DeviceProfileName,
                devicesUpdatesDto.DeviceProfileId,
                devicesUpdatesDto.AssignedEsp32Version, devicesUpdatesDto.AssignedStmVersion);
            if (stmAndEspExists)
                return;

            var evseAssignedOtaDefaultOtaDetail =
                await
                    _otaService.GetEvseAssignedOtaDefaultOtaDetail(devicesUpdatesDto.WallboxesToUpdate.First()
                        .SerialNumber);
            // With no detail from the backend, nothing is downloaded, yet the finally still raises
            // the event with WbFwOnDemand.
            if (evseAssignedOtaDefaultOtaDetail == null) return;

            var stmToDownload = _mapper.Map<Firmware>(_mapper.Map<FirmwareDto>(evseAssignedOtaDefaultOtaDetail.Stm));
            var espToDownload = _mapper.Map<Firmware>(_mapper.Map<FirmwareDto>(evseAssignedOtaDefaultOtaDetail.Esp));

            await _firmwareRepository.InsertAsync(stmToDownload);
            await _otaService.DownloadOTAAsync(stmToDownload);

            await _firmwareRepository.InsertAsync(espToDownload);
            await _otaService.DownloadOTAAsync(espToDownload);
        }
        finally
        {
            _inProgress = false;
            _weakEventManager.RaiseEvent(this, new DownloadTriggerEventArgs(DownloadTrigger.WbFwOnDemand),
                nameof(DownloadCompleted));
            _sender.SendMessage(this, NetworkMessage<string>.Create(GetType(), false.ToString(),
                NetworkMessages.SyncCompleted));
        }
    }


    public bool HasToNotifyDownloadFirmwares()
    {
        // This is true only after a sync triggered by Auth found pending updates and nothing has
        // marked them as shown since, either SetDownloadNotified or a later ConnectionRetrived
        // sync.
        return _updatesAvailable && !_updatesAvailableAlreadyShown;
    }

    public void SetDownloadNotified()
    {
        _updatesAvailableAlreadyShown = true;
    }

    /// <summary>
    /// Handlers are kept by _weakEventManager. Each public download method raises the event by this
    /// name from its finally.
    /// </summary>
    public event EventHandler<DownloadTriggerEventArgs> DownloadCompleted
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }

    private async Task StartUpdateableFirmwaresDownloadAsync(List<Services.Dtos.DeviceVersion> updateableWallboxVersions)
    {
        // The rows are deleted, not the table: the favourites and networks pages read it while
        // this sync runs (both reload when the Internet returns), and a dropped table fails them.
        await _updateableFirmwaresRepository.Init();
        await _updateableFirmwaresRepository.TryDeleteAllAsync();

        // Stored firmware is read before the cleanup loop below decides which rows to delete.
        var localOtas = await _firmwareRepository.GetAllAsync();

        // Chargers whose assigned ESP or STM version is blank are left out of both the
        // pending-update table and the firmware cleanup.
        var realUpdateableWallboxVersions =
            updateableWallboxVersions
                .Where(x => !string.IsNullOrWhiteSpace(x.AssignedEsp32Version) &&
                            !string.IsNullOrWhiteSpace(x.AssignedStmVersion)).ToList();

        foreach (var item in realUpdateableWallboxVersions)
        {
            // A charger is pending when either chip differs. For example, package ESP "2.1" with
            // reported "2.1" but package STM "1.5" with reported "1.4" is still inserted.
            if (!item.AssignedEsp32Version.Equals(item.ActualEsp32Version) ||
                !item.AssignedStmVersion.Equals(item.ActualStmVersion))
            {
                // Only chargers that differ on at least one chip reach the pending-update table.
                var k = _mapper.Map<UpdateableFirmwares>(item);
                await _updateableFirmwaresRepository.InsertAsync(k);
            }
        }

        // The cleanup checks against every charger with both versions assigned, including chargers
        // that are already up to date, so firmware assigned to an up-to-date charger is kept. The
        // string comparisons are exact: "2.1" does not match "2.1.0".
        foreach (var item in localOtas)
        {
            // A stored firmware is kept only if some charger with the same profile is assigned that
            // exact version on either chip. Otherwise its row is deleted.
            var version = realUpdateableWallboxVersions.FirstOrDefault(x =>
                x.DeviceProfileId.Equals(item.ProfileType) && (x.AssignedEsp32Version.Equals(item.VersionNumber) ||
                                                               x.AssignedStmVersion.Equals(item.VersionNumber)));
            if (version == null)
            {
                await _firmwareRepository.DeleteAsync(item);
            }
        }
    }

    private async Task RemoveFwFromLocalAsync()
    {
        // This clears every stored version report, not only the ones patched in this sync.
        await _wallboxFirmwareToUploadRepository.DeleteAllAsync();
    }

    /// <summary>
    /// Every current favourite is first set to false locally, and then only chargers in the
    /// favourite networks are set back to true. A favourite that is not in a manageable network
    /// therefore stays false. The favourites are read again here, and the networks are processed
    /// concurrently.
    /// </summary>
    private async Task CacheFavouritesNetworks(IEnumerable<NetworkEvsesDto> favouritesNetworkWallboxes)
    {
        var favourites = await _wallboxService.GetFavouritesSerialNumbers();
        foreach (var favourite in favourites)
            await _wallboxService.SetLocalWallboxAsFavoriteAsync(favourite, false);

        await Parallel.ForEachAsync(favouritesNetworkWallboxes, async (favouritesNetworkWallbox, _) =>
            {
                var favouritesEvses = favouritesNetworkWallbox.Evses.Where(x => favourites.Contains(x.SerialNumber));
                foreach (var fe in favouritesEvses)
                {
                    await _wallboxService.SetLocalWallboxAsFavoriteAsync(fe.SerialNumber, true);
                }

                var key = CacheKeyHelper.GetEvsesInNetworkCacheKey(favouritesNetworkWallbox.Network.Uid);
                await _networkService.CacheManageableEvseInNetworkAsync(favouritesNetworkWallbox);
            }
        );
    }

    private void CacheCountries(IEnumerable<CountryDto> countries, string culture)
    {
        // The list is sorted by translated name and stored twice: under the culture's key and
        // under a fixed key. The fixed key always holds the list cached by the latest sync.
        var list = countries.OrderBy(x => x.TranslatedName).ToList();
        _cacheRepository.Add(CacheKeyHelper.GetCountryCacheKey(culture), list);
        _cacheRepository.Add("CountriesCache", list);

    }

    private async Task<List<WallboxFirmwareToUpload>> GetFwFromLocalAsync()
    {
        // A null result from the repository becomes an empty list.
        return await _wallboxFirmwareToUploadRepository.GetAllAsync() ?? new List<WallboxFirmwareToUpload>();
    }

    private async Task SetDownloadsAttributes(DownloadTrigger trigger)
    {
        // An empty pending-update table leaves both flags unchanged.
        if (!(await _updateableFirmwaresRepository.GetAllAsync()).Any())
            return;


        switch (trigger)
        {
            // After a sync triggered by Auth, the user is to be notified again, even if an earlier
            // notice was shown.
            case DownloadTrigger.Auth:
                _updatesAvailable = true;
                _updatesAvailableAlreadyShown = false;
                break;
            // After a sync triggered by ConnectionRetrived, the reminder popup is sent at most
            // once until an Auth sync resets the shown flag. This path does not set
            // _updatesAvailable. Any other trigger changes nothing.
            case DownloadTrigger.ConnectionRetrived:
                if (!_updatesAvailableAlreadyShown)
                {
                    _updatesAvailableAlreadyShown = true;
                    _sender.SendMessage(this, SyncMessage.Create(GetType(), SyncMessages.ShowRemindFwPopup));
                }

                break;
        }
    }

    /// <summary>
    /// There are four outcomes, decided by the Updated stamps. With no local user, the remote user
    /// is inserted. If the remote stamp is later, the local user is overwritten. If the local stamp
    /// is later, the local attributes are pushed through the background service. If the stamps are
    /// equal, nothing happens.
    /// </summary>
    private async Task StartUserDownloadAsync(UserDto tbUserDto)
    {
        var localUser = await LoadLocalUser(tbUserDto);
        if (localUser == null)
        {
            var userModel = _mapper.Map<User>(tbUserDto);
            await _userRepository.InsertAsync(userModel);

            return;
        }

        if (IsLocalUserOlder(tbUserDto, localUser))
        {
            await UpdateLocalUserWithRemote(tbUserDto, localUser);
            return;
        }

        if (IsLocalUserNewest(tbUserDto, localUser))
        {
            await _userBackGroundService.CheckAndPutUserAttributesAsync(localUser);
        }
    }

    private async Task<User> LoadLocalUser(UserDto tbUserDto)
    {
        var user = await _userRepository.FindUserByEmailAsync(tbUserDto.Email);

        return user;
    }

    //update model
    private async Task UpdateLocalUserWithRemote(UserDto tbUserDto, User localUser)
    {
        // Only these attributes and the remote Id, stored as EntityId, are copied; every other
        // local field keeps its value.
        localUser.Name = tbUserDto.UserAttribute.Name;
        localUser.Surname = tbUserDto.UserAttribute.Surname;
        localUser.Address = tbUserDto.UserAttribute.Address;
        localUser.City = tbUserDto.UserAttribute.City;
        localUser.Province = tbUserDto.UserAttribute.Province;
        localUser.Telefono = tbUserDto.UserAttribute.Telefono;
        localUser.Cap = tbUserDto.UserAttribute.Cap;
        localUser.Updated = tbUserDto.UserAttribute.Updated;
        localUser.EntityId = tbUserDto.Id;
        localUser.SuperAdmin = tbUserDto.UserAttribute.SuperAdmin;
        await _userRepository.UpdateAsync(localUser);
    }

    private async Task StartAppConfigurationDownloadAsync(AppConfigurationDto appConfigurationDto)
    {
        // The table is dropped and recreated, so it holds exactly one row after each sync. If the
        // insert throws, the table is left empty.
        await _appConfigurationRepository.DeleteTable();
        await _appConfigurationRepository.Init();
        var appConfigurationModel = _mapper.Map<AppConfiguration>(appConfigurationDto);
        await _appConfigurationRepository.InsertAsync(appConfigurationModel);
    }

    private async Task StartOtaConfigurationDownloadAsync(OtaConfigurationDto otaConfigurationDto)
    {
        await _otaConfigurationRepository.DeleteTable();
        await _otaConfigurationRepository.Init();

        var otaConfigurationModel = _mapper.Map<OtaConfiguration>(otaConfigurationDto);
        await _otaConfigurationRepository.InsertAsync(otaConfigurationModel);
    }

    private async Task StartDeviceProfileDownloadAsync(IEnumerable<DeviceProfileDto> deviceProfileDtos)
    {
        // The profiles are replaced wholesale with the backend list; an empty list leaves the
        // table empty.
        await _deviceProfileRepository.DeleteTable();
        await _deviceProfileRepository.Init();
        foreach (var deviceProfileDto in deviceProfileDtos)
        {
            var deviceProfileModel = _mapper.Map<DeviceProfile>(deviceProfileDto);
            await _deviceProfileRepository.InsertAsync(deviceProfileModel);
        }
    }

    private static bool IsLocalUserNewest(UserDto remoteUser, User localUser)
    {
        // The result is true when the remote stamp is earlier than the local one; for example, a
        // remote stamp of 10:00 and a local stamp of 10:05 give a negative CompareTo result.
        return remoteUser.UserAttribute.Updated.CompareTo(localUser.Updated) < 0;
    }

    private static bool IsLocalUserOlder(UserDto remoteUser, User localUser)
    {
        return remoteUser.UserAttribute.Updated.CompareTo(localUser.Updated) > 0;
    }

    private async Task<bool> AreVersionsAlreadyStoredInLocal(string devProfileName, string devProfileId,
        string assignedEsp32Version, string assignedStmVersion)
    {
        // Both lookups use the same profile name and id; only the version and the kind of firmware
        // differ.
        var localEsp = await _firmwareRepository.GetSoftwareAsync(devProfileName, devProfileId, assignedEsp32Version);

        var localStm = await _firmwareRepository.GetFirmwareAsync(devProfileName, devProfileId, assignedStmVersion);

        // If only one chip's version is stored, the result is false, and the callers insert and
        // download both firmwares again.
        return localEsp is not null && localStm is not null;
    }

    private Task PatchFirmwareVersionAsync(WallboxFirmwareToUpload item)
    {
        // The serial number identifies the charger; the stored STM and ESP versions and the row's
        // Updated stamp are sent as its new attributes.
        return _evseApiResource.PatchEvseAttributes(item.SerialNumber, new PatchEvseOtaRequestContract()
        {
            Updated = item.Updated,
            StmVersion = item.StmVersion,
            EspVersion = item.EspVersion
        });
    }
}
