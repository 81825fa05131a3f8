/*
 * Lists what a sync request sends: a user email, favourite serial numbers, a full-sync flag,
 * country-sync options and firmware records to upload.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SyncRequestContract
{
	public string UserEmail { get; set; }
	public string[] FavouritesSerialNumbers { get; set; }
	public bool IsFullSynchronization { get; set; }
	public SyncCountriesRequestContract SyncCountriesRequest { get; set; }
	public List<WallboxFirmwareContract> WallboxFirmwareToUpload { get; set; }
}
