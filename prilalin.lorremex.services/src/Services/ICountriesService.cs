/*
 * Country and time zone lookups that return DTOs. useCache defaults to true, and
 * CachedCountriesAreExpired checks a culture's cached list. userTimeZoneId defaults to null.
 */
namespace prilalin.lorremex.services.Services;

using common.Dtos;

public interface ICountriesService
{
    Task<CountryDto> GetCountryByCoordinates(double latitude, double longitude, string culture);
    Task<CountryDto> GetCountryByDefaultName(string defaultName, string culture);
    bool CachedCountriesAreExpired(string culture);
    Task<List<CountryDto>> GetAllCountries(string culture, bool useCache = true);
    Task<TimeZoneResponseDto> GetTimeZones(string userTimeZoneId = null);

    Task<List<CountryDto>> GetFilteredCountries(string culture, string searchPattern, bool useCache = true);
}
