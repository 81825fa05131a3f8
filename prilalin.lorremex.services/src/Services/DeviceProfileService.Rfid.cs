/*
 * Resolves device profiles, and the names of profiles that support RFID, from either a local
 * repository and cache or a remote API, depending on connectivity. A profile lookup reads the
 * repository by serial number when offline, or queries the API by a name derived from the serial
 * number when online. The RFID name list is fetched online and stored under a fixed cache key, so
 * offline callers who opt in get the last online result. Wallbox RFID support then matches a
 * serial number against that list.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services
{
    public class DeviceProfileService : IDeviceProfileService
    {
        private readonly IConnectionService _connectionService;
        private readonly IDeviceProfileApiResource _deviceProfileApiResource;
        private readonly IDeviceProfileRepository _deviceProfileRepository;
        private readonly IMapper _mapper;
        private readonly IRfidResource _rfidResource;
        private readonly ICacheRepository _cacheRepository;
        public DeviceProfileService(
            IConnectionService connectionService,
            IDeviceProfileRepository deviceProfileRepository,
            IMapper mapper,
            IRfidResource rfidResource,
            ICacheRepository cacheRepository,
            IDeviceProfileApiResource deviceProfileApiResource)
        {
            _connectionService = connectionService;
            _deviceProfileRepository = deviceProfileRepository;
            _mapper = mapper;
            _rfidResource = rfidResource;
            _cacheRepository = cacheRepository;
            _deviceProfileApiResource = deviceProfileApiResource;
        }

        /// <summary>
        /// A NotFoundException from the API becomes null, so callers treat a missing profile the
        /// same way offline and online; any other exception propagates.
        /// </summary>
        private async Task<DeviceProfileDto> GetDeviceProfileFromApi(string name)
        {
            try
            {
                var deviceProfile = await _deviceProfileApiResource.GetByName(name);
                return _mapper.Map<DeviceProfileDto>(deviceProfile);
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        public async Task<DeviceProfileDto> GetDeviceProfileIdAsync(string serialNumber)
        {
            DeviceProfileDto deviceProfileDto = null;
            var name = DeviceProfileHelper.GetNameBySerialNumber(serialNumber);

            // Offline lookups go by serial number and online lookups go by the derived name, and
            // either path yields null when nothing is found.
            if (_connectionService.IsDisconnected())
            {
                var deviceProfile = await _deviceProfileRepository.GetBySerialNumberAsync(serialNumber);

                if (deviceProfile != null)
                {
                    deviceProfileDto = _mapper.Map<DeviceProfileDto>(deviceProfile);
                }
            }
            else
            {
                deviceProfileDto = await GetDeviceProfileFromApi(name);
            }

            return deviceProfileDto;
        }

        /// <summary>
        /// Returns null, not an empty array, when the resource gives null or no items, so callers
        /// must allow for a null result.
        /// </summary>
        private async Task<string[]> GetRfidSupportedDeviceProfilesNamesAsync()
        {
            var result = await _rfidResource.GetRfidSupportedDeviceProfilesAsync();
            if (result != null && result.Any())
            {
                return result
                    .Select(x => x.Name)
                    .ToArray();
            }

            return null;
        }

        public async Task<string[]> GetRfidSupportedDeviceProfilesAsync(bool useCache = false)
        {
            if (_connectionService.IsDisconnected())
            {
                // Without the useCache opt-in, offline calls fail instead of returning possibly
                // stale data.
                if (!useCache)
                {
                    throw new ConnectivityException();
                }

                // A cache miss raises MissingCacheException, so this branch never returns null to
                // the caller.
                return _cacheRepository.Get<string[]>("DeviceProfileSupporterByRfidCache")
                       ?? throw new MissingCacheException();
            }

            var result = Array.Empty<string>();
            // Any exception other than NotFoundException leaves fetched false, so a failed call
            // keeps the previously cached list.
            var fetched = false;
            try
            {
                result = await GetRfidSupportedDeviceProfilesNamesAsync();
                fetched = true;
                return result.SafeAny() ? result : Array.Empty<string>();
            }
            catch (NotFoundException)
            {
                // A not-found response counts as "no RFID profiles" and is cached, so later
                // offline calls get an empty array instead of MissingCacheException.
                result = Array.Empty<string>();
                fetched = true;
                return result;
            }
            finally
            {
                // The finally block stores the cache entry when the list was fetched or not found, so
                // an offline call with useCache returns the list from the last online call.
                if (fetched)
                {
                    _cacheRepository.Add("DeviceProfileSupporterByRfidCache", result);
                }
            }
        }

        public async Task<bool> WallboxSupportRfid(string wallboxSerialNumber)
        {
            // useCache is left false here, so this check throws ConnectivityException when
            // offline.
            var rfidProfileNames = await GetRfidSupportedDeviceProfilesAsync();
            // Matching is a substring test: with a profile name "AB1", the serial "XAB1-0042"
            // gives true.
            return rfidProfileNames.SafeAny(wallboxSerialNumber.Contains);
        }
    }
}
