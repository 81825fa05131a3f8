/*
 * Gathers the data a sync returns: device profiles, the user, OTA and app configuration, favourite
 * network wallboxes, device versions and countries.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SyncResponseContract
{
	public List<DeviceProfileContract> DeviceProfiles { get; set; }
	public UserContract User { get; set; }
	public OtaConfigurationContract OtaConfiguration { get; set; }
	public AppConfigurationContract AppConfiguration { get; set; }
	public List<UserNetworkDevicesContract> FavouritesNetworkWallboxes { get; set; }
	public List<DeviceVersionContract> DevicesVersions { get; set; }
	public List<CountryContract> Countries { get; set; }
}
