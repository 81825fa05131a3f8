/*
 * Looks up countries and time zones. The three country queries default a null culture to "en-US"
 * and send the fixed Authorization value from GetWithCustomAuthAsync, while GetTimeZones uses the
 * stored bearer token.
 */
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.services.Utils;
using System.Globalization;
using System.Web;

namespace prilalin.lorremex.services.Resources;

public class CountriesResource : BaseApiResource, ICountriesResource
{
   public CountriesResource(HttpClient httpClient, IOidcService oidcService, ISecureStorage secureStorage) : base(
        httpClient, oidcService, secureStorage)
    {
    }

    public async Task<CountryContract> GetCountryByCoordinates(double latitude, double longitude,
        string culture)
    {
        culture ??= "en-US";
        // Invariant formatting keeps a dot as the decimal separator: 45.5 becomes "45.5" even when
        // the current culture would write "45,5".
        var lat = latitude.ToString(CultureInfo.InvariantCulture);
        var lon = longitude.ToString(CultureInfo.InvariantCulture);
        var countryResponse =
            await GetWithCustomAuthAsync($"v3/countries?latitude={lat}&longitude={lon}&culture={culture}");

        return await ApiUtils.GetResponse<CountryContract>(countryResponse);
    }

    public async Task<IEnumerable<CountryContract>> GetAllCountries(string culture)
    {
        culture ??= "en-US";
        var countryResponse =
            await GetWithCustomAuthAsync($"v3/countries/{culture}");

        return await ApiUtils.GetResponse<IEnumerable<CountryContract>>(countryResponse);
    }

    public async Task<IEnumerable<CountryContract>> GetFilteredCountries(string culture,
        string searchPattern)
    {
        culture ??= "en-US";
        // The search pattern goes into the query string as given, with no encoding step here.
        var countryResponse =
            await GetWithCustomAuthAsync($"v3/countries/{culture}/search?searchPattern={searchPattern}");

        return await ApiUtils.GetResponse<IEnumerable<CountryContract>>(countryResponse);
    }
    
    public async Task<TimeZoneResponseContract> GetTimeZones(string userTimeZoneId)
    {
        // UrlEncode escapes the id, so "Europe/Paris" is sent as "Europe%2fParis".
        var response = await GetAsync($"v3/timezones?userTimeZoneId={HttpUtility.UrlEncode(userTimeZoneId)}");
        return await ApiUtils.GetResponse<TimeZoneResponseContract>(response);
    }
}
