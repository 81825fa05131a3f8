/*
 * Looks up countries and time zones from a remote resource, with a cache kept under two keys. One
 * key is per culture, and the shared key "CountriesCache" holds the most recent full list fetched
 * for any culture. Online full-list fetches are mapped, sorted by translated name and written
 * under both keys, and the shared key serves as the fallback when the connection service reports
 * offline. NotFoundException from these lookups turns into null or an empty list, and lookups that
 * can only be served remotely throw ConnectivityException when offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.repositories.Helpers;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services
{
    public class CountriesService : ICountriesService
    {
        private readonly ICountriesResource _countriesResource;
        private readonly IMapper _mapper;
        private readonly ICacheRepository _cacheRepository;
        private readonly IConnectionService _connectionService;

        public CountriesService(
            ICountriesResource countriesResource,
            IMapper mapper,
            ICacheRepository cacheRepository,
            IConnectionService connectionService)
        {
            _countriesResource = countriesResource;
            _mapper = mapper;
            _cacheRepository = cacheRepository;
            _connectionService = connectionService;
        }

        /// <summary>
        /// This lookup has no cache, so it throws when offline instead of falling back.
        /// </summary>
        public async Task<CountryDto> GetCountryByCoordinates(double latitude, double longitude, string culture)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new common.Exceptions.ConnectivityException();
            }

            var contractDto = await _countriesResource.GetCountryByCoordinates(latitude, longitude, culture);
            return _mapper.Map<CountryDto>(contractDto);
        }

        /// <summary>
        /// Tries the per-culture cache first, then the shared cache when offline, then a remote
        /// fetch that fills both keys. The match uses Equals on Name, so it is ordinal and
        /// case-sensitive, and it returns null when no country matches.
        /// </summary>
        public async Task<CountryDto> GetCountryByDefaultName(string defaultName, string culture)
        {
            try
            {
                var cachedEntities = await _cacheRepository.GetAsync<IEnumerable<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture));
                if (cachedEntities != null)
                {
                    return cachedEntities.FirstOrDefault(x => x.Name.Equals(defaultName));
                }

                if (_connectionService.IsDisconnected())
                {
                    // The shared key holds whichever culture's list was stored last, and it may
                    // hold nothing, which gives null.
                    var allCachedCountries = await _cacheRepository.GetAsync<IEnumerable<CountryDto>>("CountriesCache");
                    return allCachedCountries?.FirstOrDefault(x => x.Name.Equals(defaultName));
                }

                var countries = await _countriesResource.GetAllCountries(culture);
                var countriesListMapped = _mapper.Map<IEnumerable<CountryDto>>(countries);
                var orderedCountries = countriesListMapped.OrderBy(x => x.TranslatedName).ToList();

                _cacheRepository.Add<IEnumerable<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture), orderedCountries);
                _cacheRepository.Add<IEnumerable<CountryDto>>("CountriesCache", orderedCountries);

                // This searches the unsorted mapped sequence, but it holds the same items that
                // were just cached in sorted order.
                return countriesListMapped.FirstOrDefault(x => x.Name.Equals(defaultName));
            }
            catch (common.Exceptions.NotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true when SafeAny finds no items in the per-culture entry, or when reading that
        /// entry throws for any reason.
        /// </summary>
        public bool CachedCountriesAreExpired(string culture)
        {
            try
            {
                return !_cacheRepository.Get<IEnumerable<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture)).SafeAny();
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// With useCache false, the per-culture cache is neither read nor written. Even then, an
        /// offline call still falls back to the shared key, and gives an empty list when that key
        /// holds nothing.
        /// </summary>
        public async Task<List<CountryDto>> GetAllCountries(string culture, bool useCache = true)
        {
            try
            {
                if (useCache)
                {
                    var cachedEntities = await _cacheRepository.GetAsync<List<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture));
                    if (cachedEntities != null)
                    {
                        //NOTE: OK, go on using cached elements.
                        return cachedEntities;
                    }
                }

                if (_connectionService.IsDisconnected())
                {
                    return await _cacheRepository.GetAsync<List<CountryDto>>("CountriesCache") ?? new List<CountryDto>();
                }

                var countries = await _countriesResource.GetAllCountries(culture);
                var countriesListMapped = _mapper.Map<IEnumerable<CountryDto>>(countries);
                var orderedCountries = countriesListMapped.OrderBy(x => x.TranslatedName).ToList();

                if (useCache)
                {
                    _cacheRepository.Add<IEnumerable<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture), orderedCountries);
                    _cacheRepository.Add<IEnumerable<CountryDto>>("CountriesCache", orderedCountries);
                }

                return orderedCountries;
            }
            catch (common.Exceptions.NotFoundException)
            {
                return new List<CountryDto>();
            }
        }

        public async Task<List<CountryDto>> GetFilteredCountries(string culture, string searchPattern, bool useCache = true)
        {
            try
            {
                if (useCache)
                {
                    var cachedEntities = await _cacheRepository.GetAsync<List<CountryDto>>(CacheKeyHelper.GetCountryCacheKey(culture));
                    // The filter is a case-insensitive substring match on TranslatedName. For
                    // example, the pattern "ITA" becomes "ita", which matches "Italia" once that
                    // name is lowered to "italia".
                    if (cachedEntities != null)
                    {
                        //NOTE: OK, go on using cached elements.
                        return cachedEntities.Where(x => x.TranslatedName.ToLower().Contains(searchPattern.ToLower())).ToList();
                    }
                }

                if (_connectionService.IsDisconnected())
                {
                    var countries = await _cacheRepository.GetAsync<List<CountryDto>>("CountriesCache") ?? new List<CountryDto>();
                    return countries.Where(x => x.TranslatedName.ToLower().Contains(searchPattern.ToLower())).ToList();
                }

                // Online, the filtering happens in the remote call, and the result is not cached.
                // Writing it would replace the full list under the same keys with a filtered one.
                var contractDtos = await _countriesResource.GetFilteredCountries(culture, searchPattern);
                var countriesListMapped = _mapper.Map<IEnumerable<CountryDto>>(contractDtos);
                var orderedCountries = countriesListMapped.OrderBy(x => x.TranslatedName).ToList();

                return orderedCountries;
            }
            catch (common.Exceptions.NotFoundException)
            {
                return new List<CountryDto>();
            }
        }

        public async Task<TimeZoneResponseDto> GetTimeZones(string userTimeZoneId = null)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new common.Exceptions.ConnectivityException();
            }

            // A null or whitespace id is replaced with the device's local time zone id before the
            // request.
            userTimeZoneId = string.IsNullOrWhiteSpace(userTimeZoneId) ? TimeZoneInfo.Local.Id : userTimeZoneId;
            var contract = await _countriesResource.GetTimeZones(userTimeZoneId);
            return _mapper.Map<TimeZoneResponseDto>(contract);
        }

        /// <summary>
        /// Matches the English name case-insensitively, and returns false for null. The Switzerland
        /// check below works the same way.
        /// </summary>
        public static bool IsCountryItaly(string country)
        {
            return country != null && country.ToUpper() == "ITALY";
        }

        public static bool IsCountrySwitzerland(string country)
        {
            return country != null && country.ToUpper() == "SWITZERLAND";
        }
    }
}
