/*
 * Coordinates putting a charging network, or a single wallbox, into a maintenance lock that is
 * held both in local repositories and on a remote API, and later pushes the edited settings back
 * and releases the lock. An insert first checks that no remote lock exists, then saves local rows,
 * then claims the remote lock, and rolls back whichever side already succeeded if a later step
 * fails. While the lock is held, local records move from InProgress to Finalized or Junk.
 * Synchronization then uploads Finalized records, but only while the remote lock still carries the
 * current user's email, and deletes the remote lock and local rows afterwards.
 */
using AutoMapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.repositories.Maintenance.Models;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Extensions;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Resources;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// The local network record and its wallbox records are linked only through
    /// WallboxMaintenance.NetworkMaintenanceId, so every lookup and delete below filters by that id
    /// or by serial number.
    /// </summary>
    public class MaintenanceService : IMaintenanceService
    {
        /// <summary>
        /// Every dependency is injected once in the constructor and never reassigned, so the
        /// service keeps no per-call state between operations.
        /// </summary>
        private readonly IConnectionService _connectionService;
        private readonly IWallboxMaintenanceRepository _wallboxMaintenanceRepository;
        private readonly INetworkMaintenanceRepository _networkMaintenanceRepository;
        private readonly IMaintenanceApiResource _maintenanceApiResource;
        private readonly INetworkService _networkService;
        private readonly IWallboxService _wallboxService;
        private readonly IWallboxRepository _wallboxRepository;
        private readonly IMapper _mapper;
        private readonly IWallboxVersionMaintenanceRepository _wallboxVersionMaintenanceRepository;
        private readonly IOTAService _otaService;
        private readonly ISecureStorageHelper _secureStorageHelper;
        private readonly IOtaConfigurationService _otaConfigurationService;
        private readonly IEvseApiResource _evseApiResource;
        private readonly IEvseService _evseService;
        private readonly ILogger<MaintenanceService> _logger;

        public MaintenanceService(IConnectionService connectionService, IWallboxMaintenanceRepository wallboxMaintenanceRepository, INetworkMaintenanceRepository networkMaintenanceRepository, INetworkService networkService, IWallboxService wallboxService, IMapper mapper, IWallboxVersionMaintenanceRepository wallboxVersionMaintenanceRepository, IOTAService otaService, IMaintenanceApiResource maintenanceApiResource, ISecureStorageHelper secureStorageHelper, IOtaConfigurationService otaConfigurationService, IEvseApiResource evseApiResource, IEvseService evseService, IWallboxRepository wallboxRepository, ILogger<MaintenanceService> logger)
        {
            _connectionService = connectionService;
            _wallboxMaintenanceRepository = wallboxMaintenanceRepository;
            _networkMaintenanceRepository = networkMaintenanceRepository;
            _networkService = networkService;
            _wallboxService = wallboxService;
            _mapper = mapper;
            _wallboxVersionMaintenanceRepository = wallboxVersionMaintenanceRepository;
            _otaService = otaService;
            _maintenanceApiResource = maintenanceApiResource;
            _secureStorageHelper = secureStorageHelper;
            _otaConfigurationService = otaConfigurationService;
            _evseApiResource = evseApiResource;
            _evseService = evseService;
            _wallboxRepository = wallboxRepository;
            _logger = logger;
        }

        /// <summary>
        /// The order is availability check, local save, then remote claim, so a remote lock is
        /// never taken without local rows to back it.
        /// </summary>
        public async Task InsertMaintenanceAsync(MaintenanceDto maintenanceDto)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // The stage is set before saving, so a new record always starts as InProgress;
            // JunkLocalAllInProgressMaintenance later relies on that value.
            var networkMaintenance = _mapper.Map<NetworkMaintenance>(maintenanceDto.Network);
            networkMaintenance.Stage = MaintenanceStage.InProgress;

            var localError = false;
            var remoteError = false;
            try
            {
                // A remote lock that already exists by uid means another session owns the network.
                // The MaintenanceException thrown here is not matched by the two catch clauses
                // below, so it reaches the caller directly.
                if (!await IsRemoteMaintenanceAvailable(maintenanceDto.Network.Uid))
                {
                    throw new MaintenanceException("NetworkInMaintenance");
                }

                var wallboxesMaintenance = _mapper.Map<List<WallboxMaintenance>>(maintenanceDto.Wallboxes);
                // Inserting the network row yields the id that each wallbox row is given, for
                // example id 7 makes every wallbox NetworkMaintenanceId 7.
                await SaveLocalMaintenanceInfos(networkMaintenance, wallboxesMaintenance);
                // A false result means the API refused the lock between the availability check and
                // this call, so the local rows just saved are removed before reporting the network
                // as locked.
                if (!await BlockNetworkRemotely(networkMaintenance.Uid))
                {
                    await RemoveLocalMaintenanceInfos(networkMaintenance);
                    throw new MaintenanceException("NetworkInMaintenance");
                }
            }
            catch (LocalMaintenanceException)
            {
                localError = true;
            }
            catch (RemoteMaintenanceException)
            {
                remoteError = true;
            }

            // Cleanup runs outside the catch blocks so the awaited rollback calls are not
            // themselves inside a handler for the same failure.
            if (localError)
            {
                await RemoveLocalMaintenanceInfos(networkMaintenance);
                throw new MaintenanceException("NetworkInMaintenanceLocalSaveError");
            }

            // A remote failure can happen after the lock was partly created, so the remote lock is
            // released first, then the local rows.
            if (remoteError)
            {
                await InnerRemoveRemoteMaintenance(networkMaintenance.Uid);
                await RemoveLocalMaintenanceInfos(networkMaintenance);
                throw new MaintenanceException("NetworkInMaintenanceRemoteError");
            }
        }

        /// <summary>
        /// Mirrors InsertMaintenanceAsync for one wallbox. It uses the EVSE API, identifies the
        /// wallbox by serial number, and attaches the local row to an already saved network record
        /// instead of creating one.
        /// </summary>
        public async Task InsertEvseInMaintenanceAsync(NetworkDto network, IWallboxDto wallbox)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            var wallboxMaintenance = _mapper.Map<WallboxMaintenance>(wallbox);

            var localError = false;
            var remoteError = false;
            try
            {
                if (!await IsRemoteEvseAvailable(wallbox.SerialNumber))
                {
                    throw new MaintenanceException("WallboxInMaintenance");
                }

                // This fails with LocalMaintenanceException when no local network record matches
                // network.Uid, so a wallbox can only be added while its network is already held
                // locally.
                await SaveLocalWallboxMaintenanceInfos(network, wallboxMaintenance);
                // The remote call needs both the network uid and the serial, while rollback on
                // refusal removes every local row that has this serial number.
                if (!await BlockEvseRemotely(network.Uid, wallbox.SerialNumber))
                {
                    await RemoveLocalMaintenanceInfos(wallboxMaintenance);
                    throw new MaintenanceException("WallboxInMaintenance");
                }
            }
            catch (LocalMaintenanceException)
            {
                localError = true;
            }
            catch (RemoteMaintenanceException)
            {
                remoteError = true;
            }

            if (localError)
            {
                await RemoveLocalMaintenanceInfos(wallboxMaintenance);
                throw new MaintenanceException("WallboxInMaintenanceLocalSaveError");
            }

            if (remoteError)
            {
                // The remote release is keyed by serial only, matching how IsRemoteEvseAvailable
                // queries the lock.
                await InnerRemoveRemoteEvseMaintenance(wallboxMaintenance.SerialNumber);
                await RemoveLocalMaintenanceInfos(wallboxMaintenance);
                throw new MaintenanceException("WallboxInMaintenanceRemoteError");
            }
        }

        /// <summary>
        /// Keeps at most one version-maintenance row per serial number by deleting the existing one
        /// before inserting the new firmware assignment. Only a LocalMaintenanceException is
        /// translated into MaintenanceException; any other exception propagates unchanged.
        /// </summary>
        public async Task InsertLocalWallboxAssignedFwMaintenanceAsync(string serialNumber, string deviceProfileId, string assignedStm, string assignedEsp)
        {
            try
            {
                var localsWallboxVersionMaintenance = await _wallboxVersionMaintenanceRepository.GetBySerialNumber(serialNumber);
                if (localsWallboxVersionMaintenance != null)
                {
                    await _wallboxVersionMaintenanceRepository.DeleteAsync(localsWallboxVersionMaintenance);
                }

                var wallboxVersionMaintenanceDb = new WallboxVersionMaintenance()
                {
                    SerialNumber = serialNumber,
                    AssignedFirmwareVersion = assignedStm,
                    AssignedSoftwareVersion = assignedEsp,
                    DeviceProfileId = deviceProfileId
                };

                await _wallboxVersionMaintenanceRepository.InsertAsync(wallboxVersionMaintenanceDb);
            }
            catch (LocalMaintenanceException)
            {
                throw new MaintenanceException("WallboxInMaintenanceLocalSaveError");
            }
        }

        /// <summary>
        /// Every failure, including a missing network record (First throws) or a network record
        /// without an id, is wrapped in LocalMaintenanceException so the caller's local rollback
        /// path handles it.
        /// </summary>
        private async Task SaveLocalWallboxMaintenanceInfos(NetworkDto network, WallboxMaintenance wallboxMaintenance)
        {
            try
            {
                var networksMaintenance = await _networkMaintenanceRepository.GetAllAsync();
                var networkDb = networksMaintenance.First(x => x.Uid == network.Uid);

                wallboxMaintenance.NetworkMaintenanceId = networkDb.Id!.Value;
                // IsNew marks a wallbox that was added during maintenance.
                // FinalizeRemoteMaintenanceAsync pairs such wallboxes to the network instead of
                // updating an existing remote EVSE.
                wallboxMaintenance.IsNew = true;
                // UpdateNeeded has to be true for FinalizeRemoteMaintenanceAsync to pick the row
                // up.
                wallboxMaintenance.UpdateNeeded = true;

                await _wallboxMaintenanceRepository.InsertAsync(wallboxMaintenance);
            }
            catch (Exception ex)
            {
                throw new LocalMaintenanceException(ex);
            }
        }

        /// <summary>
        /// Releases only the remote lock after the connectivity check; local maintenance rows stay
        /// as they are.
        /// </summary>
        public Task DeleteRemoteMaintenanceNetworkAsync(string networkUid)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            return InnerRemoveRemoteMaintenance(networkUid);
        }

        /// <summary>
        /// Same as DeleteRemoteMaintenanceWallboxAsync's network counterpart: only the remote EVSE
        /// lock is released, and local rows are kept.
        /// </summary>
        public Task DeleteRemoteMaintenanceWallboxAsync(string wallboxSerialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            return InnerRemoveRemoteEvseMaintenance(wallboxSerialNumber);
        }

        /// <summary>
        /// Ends a network's maintenance on both sides. When no local record matches networkUid it
        /// returns without contacting the API, which makes a repeated call for the same uid a
        /// no-op.
        /// </summary>
        public async Task DeleteMaintenanceAsync(string networkUid)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            var networkMaintenance = await GetLocalAsync(networkUid);
            if (networkMaintenance is null)
            {
                return;
            }

            // The wallbox rows are collected before anything is deleted, because the network row's
            // Id is what links them.
            var wallboxesMaintenance = (await _wallboxMaintenanceRepository.GetAllAsync()).Where(x => x.NetworkMaintenanceId == networkMaintenance.Id).ToList();

            // The remote lock is released before the local rows are removed. If the remote call
            // throws, the local data stays and the delete can be retried later.
            await InnerRemoveRemoteMaintenance(networkMaintenance.Uid);
            await RemoveLocalMaintenanceInfos(networkMaintenance, wallboxesMaintenance);
        }

        /// <summary>
        /// Returns the first stored network record whatever its stage, or null when the repository
        /// is empty.
        /// </summary>
        public async Task<NetworkMaintenance?> GetLocalAsync()
        {
            var result = await _networkMaintenanceRepository.GetAllAsync();
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Only InProgress records become Junk. Finalized and Junk records keep their stage, so
        /// finalized work is not thrown away.
        /// </summary>
        public async Task JunkLocalAllInProgressMaintenance()
        {
            var networkMaintenancesInProgress = (await _networkMaintenanceRepository.GetAllAsync()).Where(x => x.Stage == MaintenanceStage.InProgress).ToList();
            if (!networkMaintenancesInProgress.SafeAny())
            {
                return;
            }

            foreach (var networkMaintenance in networkMaintenancesInProgress)
            {
                networkMaintenance.Stage = MaintenanceStage.Junk;
                await _networkMaintenanceRepository.UpdateAsync(networkMaintenance);
            }
        }

        public Task JunkLocalMaintenanceAsync(NetworkDto networkDto)
        {
            return UpdateLocalMaintenanceAsync(networkDto, MaintenanceStage.Junk);
        }

        public Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto)
        {
            return UpdateLocalMaintenanceAsync(networkDto, MaintenanceStage.Finalized);
        }

        /// <summary>
        /// Wraps the single wallbox in an array so that both Finalize overloads go through the same
        /// update path.
        /// </summary>
        public Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto, IWallboxDto wallbox)
        {
            return FinalizeLocalMaintenanceAsync(networkDto, new[] { wallbox });
        }

        public Task FinalizeLocalMaintenanceAsync(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes)
        {
            return UpdateLocalMaintenanceAsync(networkDto, wallboxes, MaintenanceStage.Finalized);
        }

        /// <summary>
        /// Passing an empty array makes the shared update change only the network record's stage,
        /// because the wallbox loop is skipped when the list is empty.
        /// </summary>
        private Task UpdateLocalMaintenanceAsync(NetworkDto networkDto, MaintenanceStage stage)
        {
            return UpdateLocalMaintenanceAsync(networkDto, Array.Empty<IWallboxDto>(), stage);
        }

        /// <summary>
        /// A NotFoundException from the API means there is no remote lock and becomes null. Any
        /// other API error propagates to the caller.
        /// </summary>
        public async Task<NetworkMaintenanceDto?> GetRemoteAsync(string uid)
        {
            try
            {
                var networkMaintenance = await _maintenanceApiResource.GetNetworkInMaintenanceByUid(uid);
                return _mapper.Map<NetworkMaintenanceDto>(networkMaintenance);
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// A network is available when no remote maintenance record exists for its uid, so the
        /// result is true exactly when GetRemoteAsync returns null.
        /// </summary>
        public async Task<bool> IsRemoteMaintenanceAvailable(string networkUid)
        {
            var remoteMaintenance = await GetRemoteAsync(networkUid);
            return remoteMaintenance is null;
        }

        /// <summary>
        /// Returns whether the wallbox's network is under a remote lock and, if so, that network's
        /// uid; (false, empty) means no lock was found.
        /// </summary>
        public async Task<(bool isMaintenance, string networkUid)> IsRemoteWallboxInsideANetworkInMaintenance(string serialNumber)
        {
            var network = await _networkService.GetNetworkByEvse(serialNumber, false);
            // When the network service cannot place the serial in a network, the maintenance API
            // is asked directly by serial number; an empty NetworkUid counts as no lock.
            if (network is null)
            {
                try
                {
                    var networkMaintenance = await _maintenanceApiResource.GetNetworkInMaintenanceBySerialNumber(serialNumber);
                    if (!string.IsNullOrEmpty(networkMaintenance.NetworkUid))
                    {
                        return (true, networkMaintenance.NetworkUid);
                    }
                    else
                    {
                        return (false, string.Empty);
                    }
                }
                catch (NotFoundException)
                {
                    return (false, string.Empty);
                }
            }
            else
            {
                var networkMaintenance = await GetRemoteAsync(network.Uid);
                // NetworkId holds the contract's NetworkUid (see ContractProfile), as in the other
                // branch.
                return networkMaintenance is null ? (false, string.Empty) : (true, networkMaintenance.NetworkId);
            }
        }

        /// <summary>
        /// Uploads all local records and then always deletes them in the finally block, so local
        /// maintenance data is cleared even after an error. Errors while uploading are logged and
        /// not rethrown.
        /// </summary>
        public async Task UpdateRemoteAllLocaleMaintenancesAsync()
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // Initialised to an empty list, so if GetAllAsync throws, the finally loop has nothing
            // to delete.
            var networkMaintenances = new List<NetworkMaintenance>();
            try
            {
                networkMaintenances = await _networkMaintenanceRepository.GetAllAsync();
                await UpdateRemoteAllLocaleMaintenancesAsync(networkMaintenances);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while uploading {@LocalMaintenance}", networkMaintenances);
            }
            finally
            {
                // Records already deleted inside the loop are looked up again here.
                // DeleteMaintenanceAsync returns early for them. For example, with records A and
                // B, if B's upload throws after A was deleted, A is skipped and only B is removed
                // here. This loop can still throw ConnectivityException if the connection drops.
                foreach (var networkMaintenance in networkMaintenances)
                {
                    await DeleteMaintenanceAsync(networkMaintenance.Uid);
                }
            }
        }

        /// <summary>
        /// UnprocessableEntityException is read as the API refusing the lock and gives false. Every
        /// other failure becomes RemoteMaintenanceException, which the caller uses to trigger a
        /// remote release.
        /// </summary>
        private async Task<bool> BlockEvseRemotely(string networkUid, string serialNumber)
        {
            try
            {
                await _evseApiResource.PutEvseInMaintenance(networkUid, serialNumber);
                return true;
            }
            catch (Exception ex) when (ex is UnprocessableEntityException)
            {
                return false;
            }
            catch (Exception ex)
            {
                throw new RemoteMaintenanceException(ex);
            }
        }

        /// <summary>
        /// The check is inverted. A successful call means a lock exists, so the EVSE is not
        /// available, while NotFoundException means it is free. Other exceptions propagate.
        /// </summary>
        public async Task<bool> IsRemoteEvseAvailable(string wbSerial)
        {
            try
            {
                await _evseApiResource.IsEvseInMaintenance(wbSerial);
                return false;
            }
            catch (NotFoundException)
            {
                return true;
            }
        }

        /// <summary>
        /// Processes networks in order, and a skipped network does not end the loop. Records left
        /// unprocessed are still deleted by the caller's finally block.
        /// </summary>
        private async Task UpdateRemoteAllLocaleMaintenancesAsync(IEnumerable<NetworkMaintenance> networkMaintenances)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // The sequence is made into an array once, so the emptiness check and the loop do not
            // enumerate the source twice.
            var lockedMaintenancesForSynchronization = networkMaintenances as NetworkMaintenance[] ?? networkMaintenances.ToArray();
            if (!lockedMaintenancesForSynchronization.SafeAny())
            {
                return;
            }

            foreach (var network in lockedMaintenancesForSynchronization)
            {
                if (!network.IsSynchronizationNeeded())
                {
                    continue;
                }

                // When the remote lock is missing or belongs to another email, only local rows are
                // removed and nothing is uploaded, so another user's lock is left alone.
                if (!await IsRemoteMaintenanceStillMine(network))
                {
                    await RemoveLocalMaintenanceInfos(network);
                    continue;
                }

                // Only Finalized records push their edited settings. Other stages that need
                // synchronization just have their remote lock and local rows removed.
                if (network.Stage == MaintenanceStage.Finalized)
                {
                    await FinalizeRemoteMaintenanceAsync(network);
                }

                await DeleteMaintenanceAsync(network.Uid);
            }
        }

        /// <summary>
        /// Looks up a single record by uid; when several records share a uid, the first one in
        /// repository order is returned.
        /// </summary>
        private async Task<NetworkMaintenance?> GetLocalAsync(string uid)
        {
            var networkMaintenance = (await _networkMaintenanceRepository.GetAllAsync()).FirstOrDefault(x => x.Uid == uid);
            return networkMaintenance;
        }

        /// <summary>
        /// Rebuilds the network record from the DTO rather than editing the stored one. Copying the
        /// stored Id makes UpdateAsync overwrite the existing row, and stage replaces whatever the
        /// DTO mapping set.
        /// </summary>
        private async Task UpdateLocalMaintenanceAsync(NetworkDto networkDto, IEnumerable<IWallboxDto> wallboxes, MaintenanceStage stage)
        {
            var networkMaintenanceDb = await GetLocalAsync(networkDto.Uid);
            if (networkMaintenanceDb is null)
            {
                return;
            }

            var networkMaintenance = _mapper.Map<NetworkMaintenance>(networkDto);
            networkMaintenance.Id = networkMaintenanceDb.Id;
            networkMaintenance.Stage = stage;
            await _networkMaintenanceRepository.UpdateAsync(networkMaintenance);

            var wallboxesDto = wallboxes as IWallboxDto[] ?? wallboxes.ToArray();
            // Wallbox rows are only touched when finalizing with at least one wallbox, so a Junk
            // update leaves them as they are.
            if (stage != MaintenanceStage.Finalized || !wallboxesDto.SafeAny())
            {
                return;
            }

            foreach (var wallbox in wallboxesDto)
            {
                // Wallboxes with no local maintenance row are skipped, and only rows that already
                // exist are rewritten.
                var wallboxMaintenanceDb = (await _wallboxMaintenanceRepository.GetAllAsync()).FirstOrDefault(x => x.SerialNumber == wallbox.SerialNumber);
                if (wallboxMaintenanceDb is not null)
                {
                    var wallboxMaintenance = _mapper.Map<WallboxMaintenance>(wallbox);
                    wallboxMaintenance.Id = wallboxMaintenanceDb.Id;
                    // The link to the network and the IsNew flag come from the stored row, because
                    // a freshly mapped DTO does not have them; UpdateNeeded is forced true so
                    // finalization uploads the row.
                    wallboxMaintenance.NetworkMaintenanceId = wallboxMaintenanceDb.NetworkMaintenanceId;
                    wallboxMaintenance.IsNew = wallboxMaintenanceDb.IsNew;
                    wallboxMaintenance.UpdateNeeded = true;
                    await _wallboxMaintenanceRepository.UpdateAsync(wallboxMaintenance);
                }
            }
        }

        /// <summary>
        /// Applies the locally edited network attributes to the current remote network, then
        /// handles each wallbox flagged UpdateNeeded. Existing EVSEs are updated remotely, and
        /// wallboxes added during maintenance are paired to the network.
        /// </summary>
        private async Task FinalizeRemoteMaintenanceAsync(NetworkMaintenance maintenanceNetwork)
        {
            var maintenanceNetworkDto = _mapper.Map<NetworkDto>(maintenanceNetwork);
            var remoteNetwork = await _networkService.GetNetworkByUid(maintenanceNetworkDto.Uid);
            remoteNetwork = UpdateRemoteNetworkAttributes(maintenanceNetwork, remoteNetwork);
            await _networkService.UpdateNetworkAsync(remoteNetwork, null);

            // Rows are selected by both the network id and UpdateNeeded, so wallboxes that were
            // never edited are not sent.
            var wallboxesMaintenance = (await _wallboxMaintenanceRepository.GetAllAsync()).Where(x => x.NetworkMaintenanceId == maintenanceNetwork.Id && x.UpdateNeeded).ToList();
            foreach (var wallboxMaintenance in wallboxesMaintenance)
            {
                IWallboxDto? wallbox;
                if (!wallboxMaintenance.IsNew)
                {
                    // An existing wallbox that the EVSE service cannot find is skipped without an
                    // error.
                    wallbox = await _evseService.GetEvseBySerialNumberAsync(wallboxMaintenance.SerialNumber, true);
                    if (wallbox is not null)
                    {
                        wallbox = UpdateWallboxAttributesWithMaintenanceInfos(wallbox, wallboxMaintenance);
                        await _evseService.UpdateRemoteEvseAsync(wallbox);
                    }
                }
                else
                {
                    // A new wallbox is not on the server yet, so its base data comes from the
                    // local wallbox repository before the maintenance attributes are applied.
                    var wallboxModel = await _wallboxRepository.GetFromSerialNumberAsync(wallboxMaintenance.SerialNumber);
                    wallbox = _mapper.Map<IWallboxDto>(wallboxModel);
                    wallbox = UpdateWallboxAttributesWithMaintenanceInfos(wallbox, wallboxMaintenance);
                    await _networkService.PairEvse(wallbox, maintenanceNetworkDto, false);
                    var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(wallbox.SerialNumber);
                    // The device profile name is derived from the serial number, and the local OTA
                    // assignment is skipped for profiles that the OTA configuration reports as
                    // Linux.
                    var isLinux = await _otaConfigurationService.IsLinux(deviceProfileName);
                    if (!isLinux)
                    {
                        await _otaService.AssignLocalOtaToWb(wallbox.SerialNumber);
                    }
                    await _wallboxService.SetLocalWallboxAsFavoriteAsync(wallbox.SerialNumber, true);
                }
            }
        }

        /// <summary>
        /// Changes the passed remoteNetwork in place and returns that same instance. Only these
        /// network attributes are copied; other fields keep their remote values.
        /// </summary>
        private static NetworkDto UpdateRemoteNetworkAttributes(NetworkMaintenance maintenanceNetwork, NetworkDto remoteNetwork)
        {
            remoteNetwork.NetworkAttributeDto.GridIsThreePhase = maintenanceNetwork.GridIsThreePhase;
            remoteNetwork.NetworkAttributeDto.SupplyMaxPower = maintenanceNetwork.SupplyMaxPower;
            remoteNetwork.NetworkAttributeDto.ChargersMaxPower = maintenanceNetwork.ChargersMaxPower;
            remoteNetwork.NetworkAttributeDto.IsPhotovoltaic = maintenanceNetwork.IsPhotovoltaic;
            remoteNetwork.NetworkAttributeDto.IsPhotovoltaicThreePhase = maintenanceNetwork.IsPhotovoltaicThreephase;
            remoteNetwork.NetworkAttributeDto.IsAccumulation = maintenanceNetwork.IsAccumulation;
            remoteNetwork.NetworkAttributeDto.PhotovoltaicPeakPower = maintenanceNetwork.PhotovoltaicPeakPower;
            remoteNetwork.NetworkAttributeDto.AccumulationMaxPower = maintenanceNetwork.AccumulationMaxPower;
            remoteNetwork.NetworkAttributeDto.Arera = maintenanceNetwork.Arera;
            remoteNetwork.NetworkAttributeDto.SlaveNumber = maintenanceNetwork.SlaveNumber;
            remoteNetwork.NetworkAttributeDto.NetworkType = maintenanceNetwork.NetworkType;
            return remoteNetwork;
        }

        /// <summary>
        /// Ownership is decided by comparing the lock's UserEmail with the email stored for the
        /// current user, which is the same value BlockNetworkRemotely sends. A missing lock counts
        /// as not mine.
        /// </summary>
        private async Task<bool> IsRemoteMaintenanceStillMine(NetworkMaintenance network)
        {
            var myEmail = await _secureStorageHelper.GetCurrentUserEmailAsync();
            var remoteNetworkMaintenance = await GetRemoteAsync(network.Uid);

            if (remoteNetworkMaintenance is not null)
            {
                return remoteNetworkMaintenance.UserEmail == myEmail;
            }

            return false;
        }

        /// <summary>
        /// Changes the passed wallbox in place and returns it. It copies each stored maintenance
        /// attribute over the wallbox's current values.
        /// </summary>
        private static IWallboxDto UpdateWallboxAttributesWithMaintenanceInfos(IWallboxDto wallbox, WallboxMaintenance wallboxMaintenance)
        {
            wallbox.WallboxAttribute.Arera = wallboxMaintenance.Arera;
            wallbox.WallboxAttribute.Autostart = wallboxMaintenance.Autostart;
            wallbox.WallboxAttribute.Scheduling = wallboxMaintenance.Scheduling;
            wallbox.WallboxAttribute.Dpm = wallboxMaintenance.Dpm;
            wallbox.WallboxAttribute.Photovoltaic = wallboxMaintenance.Photovoltaic;
            wallbox.WallboxAttribute.SupplyGrid3F = wallboxMaintenance.SupplyGrid3F;
            wallbox.WallboxAttribute.SupplyGridMaxPower = wallboxMaintenance.SupplyGridMaxPower;
            wallbox.WallboxAttribute.ESP32 = wallboxMaintenance.ESP32;
            wallbox.WallboxAttribute.HwVersion = wallboxMaintenance.HwVersion;
            wallbox.WallboxAttribute.StmVersion = wallboxMaintenance.StmVersion;
            wallbox.WallboxAttribute.SCCLimit = wallboxMaintenance.SCCLimit;
            wallbox.WallboxAttribute.LocalMasterStaticAvailablePower = wallboxMaintenance.LocalMasterStaticAvailablePower;
            wallbox.WallboxAttribute.EVSEIsThreePhase = wallboxMaintenance.EVSEIsThreePhase;
            wallbox.WallboxAttribute.WiringTypeIsThreePhase = wallboxMaintenance.WiringTypeIsThreePhase;
            wallbox.WallboxAttribute.Address = wallboxMaintenance.Address;
            // Schedules are stored as a string and parsed with GetSchedule. A null or empty string
            // becomes an empty list, so Schedules is never left null.
            wallbox.WallboxAttribute.Schedules = !string.IsNullOrEmpty(wallboxMaintenance.Schedules) ? wallboxMaintenance.Schedules.GetSchedule() : new List<ScheduleDto>();
            wallbox.WallboxAttribute.WifiSSID = wallboxMaintenance.WifiSSID;
            wallbox.WallboxAttribute.WifiEnabled = wallboxMaintenance.WifiEnabled;
            wallbox.WallboxAttribute.ManagementOption = wallboxMaintenance.ManagementOption;
            wallbox.WallboxAttribute.IsOcppMode = wallboxMaintenance.IsOcppMode;
            wallbox.WallboxAttribute.OcppServer = wallboxMaintenance.OcppServer;
            wallbox.WallboxAttribute.OcppId = wallboxMaintenance.OcppId;
            wallbox.WallboxAttribute.Autoupdate = wallboxMaintenance.Autoupdate;
            // The stored values are numeric and are cast straight to the enums, so they must hold
            // defined enum values to stay meaningful.
            wallbox.WallboxAttribute.OperationgMode = (EVSEOperationgMode)wallboxMaintenance.OperationgMode;
            wallbox.WallboxAttribute.SlaveId = wallboxMaintenance.SlaveId;
            wallbox.WallboxAttribute.AcPhaseLineId1 = (AcPhaseLineId)wallboxMaintenance.AcPhaseLineId1;
            wallbox.WallboxAttribute.AcPhaseLineId2 = (AcPhaseLineId)wallboxMaintenance.AcPhaseLineId2;
            wallbox.WallboxAttribute.AcPhaseLineId3 = (AcPhaseLineId)wallboxMaintenance.AcPhaseLineId3;
            wallbox.WallboxAttribute.GridMaxCurrentL1 = wallboxMaintenance.GridMaxCurrentL1;
            wallbox.WallboxAttribute.GridMaxCurrentL2 = wallboxMaintenance.GridMaxCurrentL2;
            wallbox.WallboxAttribute.GridMaxCurrentL3 = wallboxMaintenance.GridMaxCurrentL3;
            wallbox.WallboxAttribute.CanBeAutomaticallyUpdate = wallboxMaintenance.CanBeAutomaticallyUpdate;
            wallbox.WallboxAttribute.SupplyGridCurrentExtendedRangeSensorOn = wallboxMaintenance.SupplyGridCurrentExtendedRangeSensorOn;
            wallbox.WallboxAttribute.IsDynamicLoadManagementOn = wallboxMaintenance.IsDynamicLoadManagementOn;
            return wallbox;
        }

        /// <summary>
        /// The network row is inserted first because its returned id is needed as every wallbox's
        /// NetworkMaintenanceId. A failure at any point is wrapped in LocalMaintenanceException,
        /// and the caller removes any rows that were already written.
        /// </summary>
        private async Task SaveLocalMaintenanceInfos(NetworkMaintenance network, IEnumerable<WallboxMaintenance> wallboxes)
        {
            try
            {
                var id = await _networkMaintenanceRepository.InsertAsync(network);
                foreach (var wb in wallboxes)
                {
                    wb.NetworkMaintenanceId = id;
                    await _wallboxMaintenanceRepository.InsertAsync(wb);
                }
            }
            catch (Exception ex)
            {
                throw new LocalMaintenanceException(ex);
            }
        }

        /// <summary>
        /// The lock carries the current user's email, which is the value
        /// IsRemoteMaintenanceStillMine later compares against.
        /// </summary>
        private async Task<bool> BlockNetworkRemotely(string uid)
        {
            try
            {
                await _maintenanceApiResource.PutNetworkInMaintenance(new PutNetworkInMaintenanceRequestContract
                {
                    NetworkUid = uid,
                    UserEmail = await _secureStorageHelper.GetCurrentUserEmailAsync()
                });

                return true;
            }
            catch (Exception ex) when (ex is UnprocessableEntityException)
            {
                return false;
            }
            catch (Exception ex)
            {
                throw new RemoteMaintenanceException(ex);
            }
        }

        private Task InnerRemoveRemoteMaintenance(string uid)
        {
            return _maintenanceApiResource.RemoveMaintenance(uid);
        }

        private Task InnerRemoveRemoteEvseMaintenance(string serialNumber)
        {
            return _evseApiResource.RemoveEvseInMaintenance(serialNumber);
        }

        /// <summary>
        /// A null network deletes only the given wallbox rows. Each wallbox also drops its firmware
        /// version-maintenance row, found by serial number, when one exists.
        /// </summary>
        private async Task RemoveLocalMaintenanceInfos(NetworkMaintenance? network, IList<WallboxMaintenance> wallboxes)
        {
            if (network is not null)
            {
                await _networkMaintenanceRepository.DeleteAsync(network);
            }

            foreach (var wb in wallboxes)
            {
                await _wallboxMaintenanceRepository.DeleteAsync(wb);
                var wallboxVersionMaintenance = await _wallboxVersionMaintenanceRepository.GetBySerialNumber(wb.SerialNumber);
                if (wallboxVersionMaintenance != null)
                {
                    await _wallboxVersionMaintenanceRepository.DeleteAsync(wallboxVersionMaintenance);
                }
            }
        }

        private async Task RemoveLocalMaintenanceInfos(NetworkMaintenance network)
        {
            // Collects the wallbox rows by the network's Id so that they are removed together with
            // the network row.
            var wallboxes = (await _wallboxMaintenanceRepository.GetAllAsync()).Where(x => x.NetworkMaintenanceId == network.Id).ToList();
            await RemoveLocalMaintenanceInfos(network, wallboxes);
        }

        /// <summary>
        /// Deletes every local row with this serial number, whatever network it belongs to, and
        /// leaves the network record in place.
        /// </summary>
        private async Task RemoveLocalMaintenanceInfos(WallboxMaintenance wallbox)
        {
            var wallboxesToRemove = (await _wallboxMaintenanceRepository.GetAllAsync()).Where(x => x.SerialNumber == wallbox.SerialNumber).ToList();
            await RemoveLocalMaintenanceInfos(null, wallboxesToRemove);
        }
    }
}
