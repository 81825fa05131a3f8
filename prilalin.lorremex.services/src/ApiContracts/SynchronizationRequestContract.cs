/*
 * Defines the request that ISynchronizationApiResource.Sync receives, along with an empty
 * SyncSessionHistoryContract that has no members.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class SyncSessionHistoryContract
{
}
public class SyncRequestContract
{
    public string UserEmail { get; set; } 
    public string StationsHash { get; set; }
    public string NetworksHash { get; set; }
    public string UsersHash { get; set; }
    
    public bool IsDummy { get; set; }
}
