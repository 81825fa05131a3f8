/*
 * Response from ISynchronizationApiResource.Sync. It carries stations, networks and the user, with
 * one hash for each set, matching the three hashes that SyncRequestContract sends.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SyncResponseContract
{
    public List<common.Dtos.StationDto> Stations { get; set; }
    public List<common.Dtos.NetworkDto> Networks { get; set; }
    public User User { get; set; }
    public bool IsIdentical { get; set; }

    public string StationsHash { get; set; }
    public string NetworksHash { get; set; }
    public string UsersHash { get; set; }
}
