/*
 * Groups chargers awaiting an OTA update, downloads and verifies update images, and assigns OTA
 * versions to chargers through a remote API. GetDevicesUpdates reads the locally recorded
 * updateable chargers and groups them by profile and assigned STM/ESP versions. It marks a group
 * as downloaded when both of its images appear among the stored firmware that
 * CurrentStoredUpdateAsync reports as having bytes. DownloadOTAAsync fetches an image, checks its
 * SHA-256 against the expected checksum, then stores it and raises OnDownloadCompleted. Every
 * assignment entry point goes through InnerAssignOtaToWb, which turns remote API exceptions into
 * ResultAssignFwResponse values; AssignLocalOtaToWb also inserts a local record and raises
 * OnOtaAssigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services.Dtos;
using Microsoft.Extensions.Logging;
using EventHandler = System.EventHandler;
using DeviceVersion = prilalin.lorremex.services.Services.Dtos.DeviceVersion;
using Responses = prilalin.lorremex.common.Responses;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Keeps no mutable state of its own. Everything it reads or changes lives behind the injected
    /// repositories, remote resources and event manager.
    /// </summary>
    public class OTAService : IOTAService
    {
        #region Declarations

        private readonly ILogger<OTAService> _logger;
        private readonly IFirmwareRepository _firmwareRepository;
        private readonly IUpdateableFirmwaresRepository _updateableFirmwaresRepository;
        private readonly global::AutoMapper.IMapper _mapper;
        private readonly IPrilalinOtaApiResource _prilalinOtaApiResource;
        private readonly ISendMessages _sender;
        private readonly IWallboxVersionMaintenanceRepository _wallboxVersionMaintenanceRepository;
        private readonly IEvseApiResource _evseApiResource;
        private readonly IWeakEventManager _weakEventManager;
        private readonly IOtaConfigurationService _otaConfigurationService;

        /// <summary>
        /// Subscriptions are handed to the event manager instead of a delegate field. The event is
        /// raised by passing nameof(OnDownloadCompleted) to RaiseEvent, so renaming it keeps the
        /// two in step only through nameof.
        /// </summary>
        public event EventHandler OnDownloadCompleted
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }

        /// <summary>
        /// Raised by name from AssignLocalOtaToWb, and only after a new updateable record has been
        /// inserted.
        /// </summary>
        public event EventHandler OnOtaAssigned
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }
        #endregion
        /// <summary>
        /// Only stores the injected collaborators. It checks none of them for null and calls none
        /// of them.
        /// </summary>
        public OTAService(
            ILogger<OTAService> logger,
            IFirmwareRepository firmwareRepository,
            IUpdateableFirmwaresRepository updateableFirmwaresRepository,
            global::AutoMapper.IMapper mapper,
            ISendMessages sender,
            IWallboxVersionMaintenanceRepository wallboxVersionMaintenanceRepository,
            IPrilalinOtaApiResource prilalinOtaApiResource,
            IWeakEventManager weakEventManager,
            IOtaConfigurationService otaConfigurationService,
            IEvseApiResource evseApiResource)
        {
            _logger = logger;
            _firmwareRepository = firmwareRepository;
            _updateableFirmwaresRepository = updateableFirmwaresRepository;
            _mapper = mapper;
            _sender = sender;
            _wallboxVersionMaintenanceRepository = wallboxVersionMaintenanceRepository;
            _prilalinOtaApiResource = prilalinOtaApiResource;
            _weakEventManager = weakEventManager;
            _otaConfigurationService = otaConfigurationService;
            _evseApiResource = evseApiResource;
        }

        /// <summary>
        /// Returns one DevicesUpdatesDto per distinct combination of profile id, assigned STM
        /// version and assigned ESP32 version. Each DTO lists the chargers sharing that
        /// combination. The optional serial narrows the result to groups containing that charger.
        /// </summary>
        public async Task<IEnumerable<DevicesUpdatesDto>> GetDevicesUpdates(string serialNumber = null)
        {
            var localUpdateableDevices = await _updateableFirmwaresRepository.GetAllAsync();
            
            var wbWithSameUpdate = new Dictionary<string, List<UpdateableFirmwares>>();
            var config = await _otaConfigurationService.GetAsync();
            var linuxProfiles = config.LinuxProfiles;

            // Chargers are skipped when the profile name derived from their serial is listed in
            // the OTA configuration's LinuxProfiles. Those chargers never appear in any group.
            foreach (var updateableDevice in localUpdateableDevices.Where(s=> !linuxProfiles.Contains(DeviceProfileHelper.GetNameBySerialNumber(s.SerialNumber))))
            {
                // Example: profile "7", assigned STM "1.2", assigned ESP "3.4" give the key
                // "7_1.2_3.4". Every charger with that triple lands in the same list.
                var key = $"{updateableDevice.DeviceProfileId}_{updateableDevice.AssignedStmVersion}_{updateableDevice.AssignedEsp32Version}";

                if (wbWithSameUpdate.ContainsKey(key))
                {
                    wbWithSameUpdate[key].Add(updateableDevice);
                }
                else
                {
                    wbWithSameUpdate.Add(key, new List<UpdateableFirmwares>
                    {
                        updateableDevice
                    });
                }
            }

            var updates = new List<DevicesUpdatesDto>();

            // Stored images are keyed as "{ProfileType}_{Title}_{VersionNumber}", and only images
            // whose bytes are non-empty are included.
            var currentStoredVersions = (await CurrentStoredUpdateAsync())
                .Select(x => $"{x.DeviceProfileId}_{x.VersionName}_{x.VersionNumber}")
                .ToHashSet();

            foreach (var updateable in wbWithSameUpdate)
            {
                // The profile id and both versions are read back by position from the group key,
                // splitting it on '_'.
                var deviceProfileId = updateable.Key.Split('_')[0];
                var stmVersionNumber = updateable.Key.Split('_')[1];
                var espVersionNumber = updateable.Key.Split('_')[2];
                // The profile name comes from the first charger's serial rather than from the
                // record. The group key does not include the name, so every member is treated as
                // sharing the first member's name.
                var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(updateable.Value.First().SerialNumber);

                // Both images must be present locally. Example: profile "7", name "N", STM "1.2"
                // looks for "7_N_STM_1.2", which matches a stored image with ProfileType "7",
                // Title "N_STM" and VersionNumber "1.2". The ESP check works the same way with
                // "_ESP_".
                var downloaded = currentStoredVersions.Contains($"{deviceProfileId}_{deviceProfileName}_STM_{stmVersionNumber}")
                                 && currentStoredVersions.Contains($"{deviceProfileId}_{deviceProfileName}_ESP_{espVersionNumber}");

                var update = new DevicesUpdatesDto
                {
                    DeviceProfileId = deviceProfileId,
                    DeviceProfileName = deviceProfileName,
                    AssignedEsp32Version = espVersionNumber,
                    AssignedStmVersion = stmVersionNumber,
                    Dimension = updateable.Value.First().AssignedStmSize + updateable.Value.First().AssignedEsp32Size,
                    IsAlreadyDownloaded = downloaded,
                    WallboxesToUpdate = updateable.Value.Select(x => new DeviceVersionDto
                    {
                        ActualEsp32Version = x.ActualEsp32Version,
                        ActualStmVersion = x.ActualStmVersion,
                        SerialNumber = x.SerialNumber,
                        WallboxName = x.WallboxName,
                    })
                };

                updates.Add(update);
            }

            // A blank or whitespace serial returns every group. Otherwise only groups containing
            // that charger are returned, compared case-insensitively. The result is a deferred
            // query over updates, evaluated when the caller enumerates it.
            var matchingUpdates = !string.IsNullOrWhiteSpace(serialNumber)
                ? updates.Where(x => x.WallboxesToUpdate.Any(y => string.Equals(
                                y.SerialNumber,
                                serialNumber,
                                StringComparison.InvariantCultureIgnoreCase)))
                : updates;

            return matchingUpdates;
        }

        /// <summary>
        /// Announces a connection with "True" before contacting the remote OTA API. The stored
        /// bytes, the "False" message and OnDownloadCompleted all follow only a download whose
        /// checksum matches.
        /// </summary>
        public async Task  DownloadOTAAsync(Firmware fw)
        {
            
            _sender.SendMessage(this,
                NetworkMessage<string>.Create(GetType(), true.ToString(),
                    NetworkMessages.Connection, null));
            
            byte[] littleFirmware;

            try
            {
                // Any download exception is logged and swallowed, so the caller's task completes
                // normally and nothing is stored.
                littleFirmware = await _prilalinOtaApiResource.DownloadOTAById(fw.EntityId);
            }
            catch (Exception e)
            {
                _logger.LogError("{@Method} {@Exception}", nameof(DownloadOTAAsync), e);
                return;
            }

            // An empty download leaves the firmware entity untouched and raises no event.
            if (littleFirmware.Length == 0)
            {
                return;
            }

            if (Checksum(littleFirmware, fw.Checksum))
            {
                // The verified bytes are attached to the passed entity before it is persisted. The
                // caller's object therefore carries them afterwards too.
                fw.Bytes = littleFirmware;
                
                await _firmwareRepository.UpdateAsync(fw);

                _sender.SendMessage(this,
                    NetworkMessage<string>.Create(GetType(), false.ToString(),
                        NetworkMessages.Connection, null));

                _weakEventManager.RaiseEvent(this, nameof(OnDownloadCompleted));
            }
        }

        /// <summary>
        /// Hashes the bytes with SHA-256 and renders the hash through BitConverter, which gives
        /// dash-separated uppercase hex. Example: bytes 0x0A,0xFF render as "0A-FF" and become
        /// "0AFF" once the dashes are removed. The comparison ignores case, so an expected checksum
        /// written in lowercase hex still matches.
        /// </summary>
        private bool Checksum(byte[] inputStream, string desiredChecksum)
        {
            var calculatedChecksum = BitConverter.ToString(SHA256.Create()
                .ComputeHash(inputStream)).Replace("-", String.Empty);

            return calculatedChecksum.Equals(desiredChecksum, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lists locally stored images that actually hold bytes. Title becomes VersionName and
        /// ProfileType becomes DeviceProfileId, which is the shape GetDevicesUpdates builds its
        /// lookup keys from.
        /// </summary>
        public async Task<IEnumerable<WallboxVersionDto>> CurrentStoredUpdateAsync ()
        {
            var updates = new List<WallboxVersionDto>();

            var software = await _firmwareRepository.GetAllAsync();
            var fwUpdates = software
                .Where(x => x.Bytes != null && x.Bytes.Length != 0)
                ?.Select(s => new WallboxVersionDto
                {
                    VersionName = s.Title,
                    VersionNumber = s.VersionNumber,
                    DeviceProfileId = s.ProfileType
                });

            // The projection is materialized here, so callers get a list detached from the
            // repository query.
            updates.AddRange(fwUpdates);

            return updates;
        }

        /// <summary>
        /// True when the repository returns any record for the serial, whether or not its images
        /// are downloaded.
        /// </summary>
        public async Task<bool> ThereIsWallboxUpdate(string serialNumber)
        {
            return await _updateableFirmwaresRepository.GetBySerial(serialNumber) != null;
        }

        /// <summary>
        /// Finds the record whose serial, profile and current ESP32/STM versions all equal the
        /// arguments, using case-sensitive string equality. It then checks that both assigned
        /// images are stored locally with bytes.
        /// </summary>
        public async Task<bool> WallboxHasUpdateDownloaded(string deviceProfileId, string serialNumber, string espVersion, string stmVersion)
        {
            var updateables = await _updateableFirmwaresRepository.GetAllAsync();
            var wbUpdate = updateables.FirstOrDefault(x =>
                x.SerialNumber.Equals(serialNumber)
                && x.DeviceProfileId.Equals(deviceProfileId)
                && x.ActualEsp32Version.Equals(espVersion)
                && x.ActualStmVersion.Equals(stmVersion));

            if (wbUpdate == null)
            {
                return false;
            }

            var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(serialNumber) ?? "";
            // ESP images are looked up through GetSoftwareAsync and STM images through
            // GetFirmwareAsync. The two sibling version methods below follow the same pairing.
            var localEsp = await _firmwareRepository.GetSoftwareAsync(deviceProfileName, deviceProfileId, wbUpdate.AssignedEsp32Version);
            var localStm = await _firmwareRepository.GetFirmwareAsync(deviceProfileName, deviceProfileId, wbUpdate.AssignedStmVersion);

            // A missing image or null bytes makes the lifted comparison false, so the method
            // returns true only when both images hold at least one byte.
            return localEsp?.Bytes?.Length > 0
                && localStm?.Bytes?.Length > 0;
        }

        /// <summary>
        /// Resolves the profile name from the serial and maps the remote default OTA's ESP and STM
        /// parts with AutoMapper. Exceptions from the remote call are not caught here.
        /// </summary>
        public async Task<Responses.Ota> GetDefaultOtaAsync(string serialNumber, bool isAutoupdateMode)
        {
            var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(serialNumber);
            var defaultOta = await _prilalinOtaApiResource.GetDefaultOtaDetail(deviceProfileName, isAutoupdateMode);
            var otaResponse = new Responses.Ota
            {
                DeviceProfileId = defaultOta.DeviceProfileId,
                DeviceProfileName = defaultOta.DeviceProfileName,
                Esp = _mapper.Map<Responses.OTAResponse>(defaultOta.Esp),
                Stm = _mapper.Map<Responses.OTAResponse>(defaultOta.Stm),
            };

            return otaResponse;
        }
        
        /// <summary>
        /// Returns the version number of the assigned STM image when it is stored with bytes.
        /// Returns an empty string when no matching record exists, when the image is absent or
        /// empty, or when its version number is null.
        /// </summary>
        public async Task<string> GetUpdateableWallboxDownloadedFirmwareVersion(string deviceProfileId, string serialNumber, string actualEspVersion, string actualStmVersion)
        {
            var updateables = await _updateableFirmwaresRepository.GetAllAsync();
            var wbUpdate = updateables.FirstOrDefault(x =>
                x.SerialNumber.Equals(serialNumber)
                && x.DeviceProfileId.Equals(deviceProfileId)
                && x.ActualEsp32Version.Equals(actualEspVersion)
                && x.ActualStmVersion.Equals(actualStmVersion));

            if (wbUpdate == null)
            {
                return "";
            }

            var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(serialNumber) ?? "";
            var stm = await _firmwareRepository.GetFirmwareAsync(deviceProfileName, deviceProfileId, wbUpdate.AssignedStmVersion);

            return stm?.Bytes?.Length > 0
                ? stm.VersionNumber ?? ""
                : "";
        }

        /// <summary>
        /// Mirrors the method above for the ESP32 side. The image is looked up with the assigned
        /// ESP32 version through GetSoftwareAsync.
        /// </summary>
        public async Task<string> GetUpdateableWallboxDownloadedSoftwareVersion(string deviceProfileId, string serialNumber, string actualEspVersion, string actualStmVersion)
        {
            var updateables = await _updateableFirmwaresRepository.GetAllAsync();
            var wbUpdate = updateables.FirstOrDefault(x =>
                x.SerialNumber.Equals(serialNumber)
                && x.DeviceProfileId.Equals(deviceProfileId)
                && x.ActualEsp32Version.Equals(actualEspVersion)
                && x.ActualStmVersion.Equals(actualStmVersion));

            if (wbUpdate == null)
            {
                return "";
            }

            var deviceProfileName = DeviceProfileHelper.GetNameBySerialNumber(serialNumber) ?? "";
            var stm = await _firmwareRepository.GetSoftwareAsync(deviceProfileName, deviceProfileId, wbUpdate.AssignedEsp32Version);

            return stm?.Bytes?.Length > 0
                ? stm.VersionNumber ?? ""
                : "";
        }

        /// <summary>
        /// A NotFoundException from the remote lookup becomes a null result; every other exception
        /// propagates to the caller.
        /// </summary>
        public async Task<Responses.Ota> GetEvseAssignedOtaDefaultOtaDetail(string serialNumber)
        {
            try
            {
                var defaultOta = await _prilalinOtaApiResource.GetEvseAssignedOtaDefaultOtaDetail(serialNumber);
                return new Responses.Ota
                {
                    DeviceProfileId = defaultOta.DeviceProfileId,
                    DeviceProfileName = defaultOta.DeviceProfileName,
                    Esp = _mapper.Map<Responses.OTAResponse>(defaultOta.Esp),
                    Stm = _mapper.Map<Responses.OTAResponse>(defaultOta.Stm),
                };
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Queries the CPO OTAs for a single profile name. Single requires the response to hold
        /// exactly one entry, and the InvalidOperationException it throws otherwise is not caught.
        /// Only NotFoundException becomes null.
        /// </summary>
        public async Task<Responses.Ota> GetCpoOtaDetail(string cpoName, string deviceProfileName)
        {
            try
            {
                var ota = await _prilalinOtaApiResource.GetCpoOtasDetail(cpoName, new[] { deviceProfileName });
                return new Responses.Ota
                {
                    DeviceProfileId = ota.Single().DeviceProfileId,
                    DeviceProfileName = ota.Single().DeviceProfileName,
                    Esp = _mapper.Map<Responses.OTAResponse>(ota.Single().Esp),
                    Stm = _mapper.Map<Responses.OTAResponse>(ota.Single().Stm),
                };
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Re-assigns the versions recorded in local maintenance data, passing the software version
        /// as ESP and the firmware version as STM. A local record is inserted and OnOtaAssigned
        /// raised only when the assignment succeeds and OtaHelper judges the assigned versions
        /// greater than the charger's actual ones.
        /// </summary>
        public async Task<ResultAssignFwResponse> AssignLocalOtaToWb(string serialNumber)
        {
            var localMaintenanceData = await _wallboxVersionMaintenanceRepository.GetBySerialNumber(serialNumber);
            var res = await InnerAssignOtaToWb(serialNumber, localMaintenanceData.AssignedSoftwareVersion, localMaintenanceData.AssignedFirmwareVersion);

            if (res.Item1 == ResultAssignFwResponse.Ok && OtaHelper.IsGreaterOtaVersion(res.Item2.AssignedEsp32Version, res.Item2.AssignedStmVersion, res.Item2.ActualEsp32Version, res.Item2.ActualStmVersion))
            {
                var dbUpdateable = _mapper.Map<UpdateableFirmwares>(res.Item2);
                
                await _updateableFirmwaresRepository.InsertAsync(dbUpdateable);

                _weakEventManager.RaiseEvent(this, nameof(OnOtaAssigned));
            }

            return res.Item1;
        }

        /// <summary>
        /// FwNotFound is reported to the caller as Ok, so a charger with no available OTA is not
        /// treated as a failure. All other results pass through unchanged.
        /// </summary>
        public async Task<ResultAssignFwResponse> AssignOtaToWbIfAvailable(string serialNumber, string esp, string stm)
        {
            var res = (await InnerAssignOtaToWb(serialNumber, esp, stm)).Item1;

            return res == ResultAssignFwResponse.FwNotFound
                ? ResultAssignFwResponse.Ok
                : res;
        }

        public async Task<ResultAssignFwResponse> AutoAssignOtaToWb(string serialNumber)
        {
            // Requests an automatic update with empty ESP and STM version strings, folding
            // FwNotFound into Ok as above.
            var res = (await InnerAssignOtaToWb(serialNumber, "", "", true)).Item1;

            return res == ResultAssignFwResponse.FwNotFound
                ? ResultAssignFwResponse.Ok
                : res;
        }

        /// <summary>
        /// Asks the remote EVSE API to assign the OTA, then updates the local updateable record.
        /// The returned tuple carries the assignment mapped to DeviceVersion only on Ok. Because
        /// the local update runs inside the try, a failure there is reported as GenericError even
        /// after the remote assignment has already succeeded.
        /// </summary>
        private async Task<(ResultAssignFwResponse, DeviceVersion)> InnerAssignOtaToWb(string serialNumber, string esp, string stm, bool autoUpdate = false)
        {
            try
            {
                var assignment = await _evseApiResource.AssignOta(serialNumber, new AssignOtaToDeviceRequestContract
                {
                    AutoUpdate = autoUpdate,
                    VersionEsp = esp,
                    VersionStm = stm,
                });
                
                // The local update takes STM before ESP, the reverse of this method's own
                // parameter order.
                await _updateableFirmwaresRepository.UpdateUpdateableFirmwareIfNeeded(serialNumber, stm, esp);
                return (ResultAssignFwResponse.Ok, _mapper.Map<DeviceVersion>(assignment));
            }
            catch (NotFoundException e)
            {
                // WbNotFound is checked first, so it wins when the exception also carries a
                // firmware not-found code.
                if (e.ErrorCodes.SafeAny(x => x == ServiceResponseErrorStatus.WbNotFound))
                {
                    return (ResultAssignFwResponse.WbNotFound, null);
                }

                // Any of the three software, firmware or OTA not-found codes collapses into the
                // single FwNotFound result.
                if (e.ErrorCodes.SafeAny(x => x is ServiceResponseErrorStatus.FwSoftwareNotFoundOrNotEnabled or ServiceResponseErrorStatus.FwFirmwareNotFoundOrNotEnabled or ServiceResponseErrorStatus.FwOtaNotFoundOrNotEnabled))
                {
                    return (ResultAssignFwResponse.FwNotFound, null);
                }
                
                return (ResultAssignFwResponse.GenericError, null);
            }
            catch (common.Exceptions.InvalidDataException e)
            {
                // Only a missing device profile gets its own result; other invalid-data codes
                // become GenericError.
                if (e.ErrorCodes.SafeAny(x => x == ServiceResponseErrorStatus.NotFoundDeviceProfile))
                {
                    return (ResultAssignFwResponse.DeviceProfileNotSupported, null);
                }

                return (ResultAssignFwResponse.GenericError, null);
            }
            catch (Exception)
            {
                return (ResultAssignFwResponse.GenericError, null);
            }
        }
    }
}
