/*
 * Holds a flag for whether countries must be synced and the culture to use.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SyncCountriesRequestContract
{
	public bool HasToSyncCountries { get; set; }
	public string Culture { get; set; }
}
