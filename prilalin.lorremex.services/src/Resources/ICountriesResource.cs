/*
 * Country lookups by coordinates, by culture, or by culture and search pattern, plus time zones
 * for a user's time zone id. All calls are async and return contracts.
 */
namespace prilalin.lorremex.services.Resources;

using ApiContracts;

public interface ICountriesResource
{
    Task<CountryContract> GetCountryByCoordinates(double latitude, double longitude, string culture);
    Task<IEnumerable<CountryContract>> GetAllCountries(string culture);
    Task<TimeZoneResponseContract> GetTimeZones(string userTimeZoneId);
    Task<IEnumerable<CountryContract>> GetFilteredCountries(string culture, string searchPattern);
}
